using System;
using System.Linq;
using Common.Attributes;
using HttpUtilities;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models.Exceptions;
using Daldario.Virtualization.Models.Inventory;
using Daldario.Virtualization3.Core.InventoryAdapters;
using Daldario.Virtualization3.Core.InventoryAdapters.OpenStack;
using Daldario.Virtualization3.Interfaces;
using Daldario.Virtualization3.Interfaces.Exceptions;
using Daldario.VIIS.Authorization.Json;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Logging.Filters.Attributes;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using Microsoft.AspNetCore.Mvc;
using AspNet.WebApi.Core.Extension.Json;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V3.Infrastructures;

/// <summary>
/// Контроллер для работы с инфраструктурами версии 3.x
/// </summary>
[Microsoft.AspNetCore.Mvc.Route("api/3.0/infrastructures")]
[Microsoft.AspNetCore.Mvc.ServiceFilter(typeof(ApiV3InfrastructuresControllerExceptionFilterAttribute))]
public class ApiV3InfrastructuresController:
	JsonBasedApiController
{
	private readonly IComponentLogger _logger;
	private readonly IInfrastructuresManager _infrastructuresManager;
	private readonly INsxManager _nsxManager;

	/// <summary>
	/// Конструктор для контроллера инфраструктуры
	/// </summary>
	public ApiV3InfrastructuresController(
		IComponentLogger parentComponentLogger,
		INsxManager nsxManager,
		IInfrastructuresManager infrastructuresManager)
	{
		_logger = parentComponentLogger.CreateChildLogger(GetType());

		_infrastructuresManager = infrastructuresManager;
		_nsxManager = nsxManager;
	}

	#region POST

	/// <summary>Выполняет проверку связи с инфраструктурой</summary>
	/// <param name="infrastructure">Инфраструктура</param>
	/// <returns>Статус проверки</returns>
	[Microsoft.AspNetCore.Mvc.HttpPost("testConnection")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult TestConnection([Microsoft.AspNetCore.Mvc.FromBody] Dto.Infrastructure.V3.InfrastructureDto infrastructure)
	{
		// Converting the DTO may throw on bad input, and that happens before any connection is
		// opened, so nothing needs disconnecting on that path.
		var actInfrastructure = infrastructure.ToAddModel(_logger);

		// The adapter returned by the test is only used to build the response, so it is
		// disconnected in the finally block whether or not the conversion throws.
		var adapter = _infrastructuresManager.TestConnection(actInfrastructure);
		try
		{
			// Ok wraps the DTO before the finally runs, so the status is read from a
			// still-connected adapter.
			return Ok(adapter.ToTestConnectionDto());
		}
		finally
		{
			adapter.Disconnect();
		}
	}

	/// <summary>Добавить инфраструктуру</summary>
	/// <param name="infrastructure">Новая инфраструктура</param>
	/// <returns>Статус создания</returns>
	[Microsoft.AspNetCore.Mvc.HttpPost]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult AddInfrastructure([Microsoft.AspNetCore.Mvc.FromBody] Dto.Infrastructure.V3.InfrastructureDto infrastructure)
	{
		// The add model carries the Id used below to read back the stored infrastructure.
		var actInfrastructure = infrastructure.ToAddModel(_logger);

		_infrastructuresManager.AddInfrastructure(actInfrastructure);

		// The response is built from the manager's stored copy rather than the request, so it
		// reflects whatever the manager filled in while adding.
		IInfrastructureAdapter newInfr = _infrastructuresManager.GetInfrastructure(actInfrastructure.Id);
		return Ok(newInfr.ToDto());
	}

	#endregion

	#region DELETE

	/// <summary>Удалить инфраструктуру</summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <returns>Статус удаления</returns>
	[Microsoft.AspNetCore.Mvc.HttpDelete]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult DeleteInfrastructure([Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam)
	{
		// A route value that is not a GUID throws here, before the manager is called, and the
		// exception filter turns it into an error response.
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));

		_infrastructuresManager.RemoveInfrastructure(infrastructureId);

		return Ok();
	}

	#endregion

	#region PUT

	/// <summary>Обновить инфраструктуру</summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <param name="infrastructureDto">Новая информация об инфраструктуре</param>
	/// <returns>Статус обновления</returns>
	[Microsoft.AspNetCore.Mvc.HttpPut]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult UpdateInfrastructure([Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam, [Microsoft.AspNetCore.Mvc.FromBody] Dto.Infrastructure.V3.InfrastructureDto infrastructureDto)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
		// The body is converted only after the route id has parsed, so a bad id is reported ahead
		// of body errors.
		var infrastructure = infrastructureDto.ToUpdateModel(_logger);

		_infrastructuresManager.UpdateInfrastructure(infrastructureId, infrastructure);

		// The read-back uses the route id, the same id the update was applied to.
		IInfrastructureAdapter newInfrInfo = _infrastructuresManager.GetInfrastructure(infrastructureId);
		return Ok(newInfrInfo.ToDto());
	}

	/// <summary>Пересоздать подключение к инфраструктуре</summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <returns>Статус обновления</returns>
	[Microsoft.AspNetCore.Mvc.HttpPost]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/refresh")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	public IActionResult ReconnectInfrastructure([Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));

		// If the id is unknown, GetInfrastructure throws and no reconnect is attempted.
		IInfrastructureAdapter infrastructure = _infrastructuresManager.GetInfrastructure(infrastructureId);

		// This only refreshes the deploy-side connection, and the response carries no body.
		infrastructure.RefreshConnectionForDeploy();

		return Ok();
	}

	#endregion

	#region GET

	/// <summary>Получить все инфраструктуры</summary>
	/// <returns>Массив с конфигурациями инфраструктур</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin", "ValuePublisher")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult GetInfrastructures([Microsoft.AspNetCore.Mvc.FromQuery] string? vmUuid = null)
	{
		// The list is created empty, so when no infrastructures are registered the response is an
		// empty Items array rather than an error.
		var res = new Dto.Infrastructure.V3.InfrastructureListDto { Items = [] };

		// An empty or whitespace vmUuid counts as absent and lists every infrastructure; any other
		// value must parse as a GUID.
		if (String.IsNullOrWhiteSpace(vmUuid))
		{
			foreach (IInfrastructureAdapter infr in _infrastructuresManager.GetInfrastructures())
			{
				res.Items.Add(GetDtoWithWarnings(infr));
			}
		}
		else // Это whitelist функционал
		{
			// Сюда попадаем, когда в клиенте активирован компонент Whitelist и при загрузке h-based закрывается порт
			// Контроллер ищет среди всех зарегистрированных инфр, в которой есть такая вм. Возвращает одну значение - инфру с вм
			var uuid = ParametersUtils.ParseGuidOrThrow(vmUuid, "machine uuid");
			// Throws when no connected infrastructure holds the machine, so this branch never
			// returns an empty list; it returns exactly one item.
			IInfrastructureAdapter infrWithMachine = FindInfrastructureWithSpecifiedMachine(uuid);
			res.Items.Add(GetDtoWithWarnings(infrWithMachine));
		}

		return Ok(res);
	}

	/// <summary>Получить информацию об указанной инфраструктуре</summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <returns>Конфигурация инфраструктуры</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	[ServiceLogTarget]
	public IActionResult GetInfrastructure([Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));

		IInfrastructureAdapter res = _infrastructuresManager.GetInfrastructure(infrastructureId);

		return Ok(GetDtoWithWarnings(res));
	}

	/// <summary>
	/// Получить объекты инвентаря для родительского объекта указанной инфраструктуры
	/// </summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <param name="parentId">id родительского объекта инвентаря</param>
	/// <param name="objectTypes">Типы объектов инвентаря через запятую</param>
	/// <param name="outputType">Тип вывода объектов инвентаря</param>
	/// <returns>Объекты инвентаря</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/objects")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	public IActionResult GetInventoryObjectForParent(
		[Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam,
		[Microsoft.AspNetCore.Mvc.FromQuery] string? parentId = null,
		[Microsoft.AspNetCore.Mvc.FromQuery, WrappingEnum(typeof(Dto.Inventory.InventoryObjectType))] string? objectTypes = null,
		[Microsoft.AspNetCore.Mvc.FromQuery, WrappingEnum(typeof(InventoryOutputType))] string? outputType = null)
	{
		// The output type is parsed before the infrastructure lookup, so a bad value fails without
		// touching the manager.
		var outputConvertedType = outputType.ToInventoryOutputType();
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
		IInfrastructureAdapter infr = _infrastructuresManager.GetInfrastructure(infrastructureId);
		// Object types are interpreted against this infrastructure's Type, so the same query
		// string can select different types on different platforms.
		var objType = objectTypes.ToInventoryObjectTypes(infr.Type);

		if (String.IsNullOrEmpty(parentId))
		{
			// родитель не указан - выводим корень инвентаря
			return Ok(infr.InfrastructureForDeploy.GetInventoryRoot().ToDto(objType, outputConvertedType, _logger));
		}

		// Any non-empty parentId is passed through unparsed; an unknown id is handled by the
		// deploy-side lookup.
		IInventoryObject res = infr.InfrastructureForDeploy.GetInventoryObject(parentId);
		return Ok(res.ToDto(objType, outputConvertedType, _logger));
	}

	/// <summary>Получить объект инвентаря</summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <param name="objectId">id объекта инвентаря</param>
	/// <returns>Объект инвентаря</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/objects/{objectId}")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin")]
	[SvmManagementLogTarget]
	public IActionResult GetInventoryObject(
		[Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam,
		[Microsoft.AspNetCore.Mvc.FromRoute] string objectId)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));

		IInventoryObject inv = _infrastructuresManager.GetInfrastructure(infrastructureId)
			.InfrastructureForDeploy.GetInventoryObject(objectId);
		// Each case checks both the reported Type and the concrete adapter class; a Type whose
		// object is not the expected adapter falls through to default and is reported as an
		// unknown type.
		switch (inv.Type)
		{
			case InventoryObjectType.Host when inv is HostAdapter host:
				return Ok(host.ToDto(InventoryOutputType.DetailedInfo));
			case InventoryObjectType.VirtualMachine when inv is VirtualMachineAdapter vm:
				return Ok(vm.ToDto(InventoryOutputType.DetailedInfo));
			case InventoryObjectType.Project when inv is ProjectAdapter project:
				return Ok(project.ToDto(InventoryOutputType.DetailedInfo));
			case InventoryObjectType.Domain when inv is DomainAdapter domain:
				// Domains are converted without an output type, unlike the other detailed cases.
				return Ok(domain.ToDto());
			// The root type is treated as the object not existing and maps to 404 in the exception
			// filter.
			case InventoryObjectType.Root:
				throw new InventoryObjectNotFoundException(objectId);
			default:
				throw new InventoryObjectTypeNotFoundException(inv.Type.ToString());
		}
	}

	/// <summary>
	/// Получить хост машины
	/// </summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <param name="machine">UUID машины</param>
	/// <returns>Хост машины</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/hosts")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin", "ValuePublisher")]
	[Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
	public IActionResult GetMachineHost(
		[Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam,
		[Microsoft.AspNetCore.Mvc.FromQuery(Name = "machineUuid")] string machine)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
		// Both ids are parsed before any lookup, so a malformed machine UUID fails without
		// reaching the infrastructure.
		var uuid = ParametersUtils.ParseGuidOrThrow(machine, "machine uuid");

		// Host lookup goes through the balancing side, not the deploy side used by the inventory
		// object endpoints.
		InventoryObject res = _infrastructuresManager.GetInfrastructure(infrastructureId)
			.InfrastructureForBalancing.GetMachineHostInventoryObject(uuid);

		return Ok(res.ToDto());
	}

	/// <summary>
	/// Получить текущий инвентарь для указанной инфраструктуры
	/// </summary>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <returns>Полный инвентарь</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/inventory")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin", "ValuePublisher")]
	[Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
	public IActionResult GetInventory([Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam)
	{
		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
		
		FullInventory res;
		IInfrastructureAdapter infrastructure = _infrastructuresManager.GetInfrastructure(infrastructureId);
		// For OpenStack, when the client IP is known, the inventory is narrowed to the machine
		// matching that IP. Other platforms, or OpenStack without an IP, get the full inventory.
		if (infrastructure.Type.IsOpenStackPlatform() && 
		    HttpContext.PropertyTryGetClientIp(out string? callerIp))
		{
			var info = new InventoryCallerInfo
			{
				VmInventoryFilter = VmInventoryFilter.IpAddress,
				VmInventoryFilterValue = callerIp
			};
			// The IP filter means each caller receives only the inventory relevant to its own VM.
			res = infrastructure.InfrastructureForBalancing.GetFullInventoryForSpecificVm(info);
		}
		else
			res = infrastructure.InfrastructureForBalancing.GetFullInventory();

		return Ok(res.ToDto());
	}

	/// <summary>
	/// Получить обновления инвентаря для указанной инфраструктуры
	/// </summary>
	/// <remarks>
	/// Будут построены только обновления. Инвентарь осуществляется с указанной версии
	///
	/// Отличается от <see cref="GetInventory"/> тем, что выводит только измененные или новые объекты, на указанной версии
	/// </remarks>
	/// <param name="infrastructureIdParam">id инфраструктуры</param>
	/// <param name="version">Текущая версия клиента</param>
	/// <returns>Обновления инвентаря</returns>
	[Microsoft.AspNetCore.Mvc.HttpGet]
	[Microsoft.AspNetCore.Mvc.Route("{infrastructureIdParam}/inventory/updates")]
	[AuthorizeRolesAttribute("V3AuthPolicy", "Admin", "ValuePublisher")]
	[Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
	public IActionResult GetUpdates(
		[Microsoft.AspNetCore.Mvc.FromRoute] string infrastructureIdParam,
		[Microsoft.AspNetCore.Mvc.FromQuery, ParameterMetadata(true)] int version)
	{
		// Negative versions are rejected before the infrastructure is looked up; 0 is allowed.
		if (version < 0)
			throw new ArgumentException("'version' must be greater or equal than 0", nameof(version));

		var infrastructureId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
		
		Updates res;
		IInfrastructureAdapter infrastructure = _infrastructuresManager.GetInfrastructure(infrastructureId);
		// Same caller-IP narrowing as GetInventory, applied to the incremental updates.
		if (infrastructure.Type.IsOpenStackPlatform() &&
		    HttpContext.PropertyTryGetClientIp(out string? callerIp))
		{
			var info = new InventoryCallerInfo
			{
				VmInventoryFilter = VmInventoryFilter.IpAddress,
				VmInventoryFilterValue = callerIp
			};
        
			res = infrastructure.InfrastructureForBalancing.GetInventoryUpdatesForSpecificVm(version, info);
		}
		else
			res = infrastructure.InfrastructureForBalancing.GetInventoryUpdates(version);

		return Ok(res.ToDto());
	}
	#endregion
	
	#region Helper methods

	/// <summary>
	///		Выполняет поиск среди подключенных инфраструктур той, в которой есть заданная машина
	///		Для OpenStack метод добавляет uuid машины в кеш
	/// </summary>
	/// <remarks>
	///		Работает синхронно
	/// </remarks>
	/// <returns>Возвращает инфраструктуру с нужной машиной</returns>
	private IInfrastructureAdapter FindInfrastructureWithSpecifiedMachine(Guid uuid)
	{
		// Only connected balancing infrastructures are searched, so a machine in a disconnected
		// infrastructure yields not found.
		foreach (IInfrastructureAdapter infr in _infrastructuresManager.GetInfrastructures().Where(i => i.InfrastructureForBalancing.IsConnected))
		{
			// The first match in the manager's enumeration order wins; later infrastructures are
			// not checked.
			if (infr.InfrastructureForBalancing.IsContainsMachine(uuid))
			{
				// Only OpenStack active infrastructures record the machine; other platforms return
				// without side effects.
				if (infr.InfrastructureForBalancing is IOpenStackActiveInfrastructure osActiveInfr)
				{
					// пишет в кеш
					osActiveInfr.AddSvmIdToCache(uuid);
				}
				
				return infr;
			}
		}

		// The uuid is passed as text so the exception carries the searched value.
		throw new InfrastructureWithSpecifiedMachineNotFoundException(uuid.ToString());
	}

	/// <summary>Преобразовывает инфраструктуру в dto , дополнительно находит варнинги 
	/// и добавляет их в ответ</summary>
	/// <param name="infrastructure">Инфраструктура</param>
	private Dto.Infrastructure.V3.InfrastructureDto GetDtoWithWarnings(IInfrastructureAdapter infrastructure)
	{
		var res = infrastructure.ToDto();

		// Warnings are added only when an NSX connection exists, is non-null and has a warning;
		// otherwise the DTO's Warnings are left as ToDto set them.
		if (_nsxManager.TryGetNsxConnectionForInfrastructure(infrastructure.Id, out INsxConnection? nsxConn))
		{
			if (nsxConn != null)
			{
				if (nsxConn.ConnectionWarning.HasValue)
				{
					// This replaces any existing Warnings with a single NSX warning.
					res.Warnings =
					[
						nsxConn.ConnectionWarning.Value.ToDto()
					];
				}
			}
		}
		return res;
	}
	#endregion
}
