/*
 * Serves version 1 HTTP endpoints that list, add, update and remove virtualization infrastructures
 * and read their hosts, full inventory and inventory updates. Each action parses its string
 * identifiers into Guids, calls the infrastructure manager, and converts the returned model to a
 * DTO. The NSX manager is used only when listing, to attach connection warnings. Any exception an
 * action throws reaches the filter declared at the end, which maps known exception types to
 * Conflict, NotFound or BadRequest and everything else to InternalServerError. The supported type
 * list is built once in the static constructor and shared by all requests.
 */
using System;
using System.Linq;
using Common.Attributes;
using Common.Exceptions;
using HttpUtilities;
using Daldario.Viis.Infrastructures.Dto.Infrastructure.V1;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.NsxT.Converters;
using Daldario.Viis.Infrastructures.WebApi.Converters;
using DtoToModelConverter = Daldario.Viis.Infrastructures.WebApi.Converters.DtoToModelConverter;
using Daldario.VIIS.Authorization.Xml;
using Daldario.VIIS.Logging;
using Daldario.Virtualization.Common;
using Daldario.Virtualization.Interfaces;
using Daldario.Virtualization.Models.Exceptions;
using Daldario.Virtualization.Models.Inventory;
using Microsoft.AspNetCore.Mvc;

namespace Daldario.Viis.Infrastructures.WebApi.Controllers.V1.Infrastructures
{
    /// <summary>
    /// Предоставляет доступ к API для работы с Infrastructure - экземпляров ВС-виртуализаций.
    /// </summary>
    [Route("api/1.0/virtualization")]
    [ServiceFilter(typeof(ApiV1InfrastructuresControllerExceptionFilterAttribute))]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class ApiV1InfrastructuresController : AspNet.WebApi.Core.Extension.Xml.XmlBasedApiController
    {
        private readonly IInfrastructuresManager _infrastructuresManager;
        private readonly INsxManager _nsxManager;
        private readonly IComponentLogger _logger;

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ApiV1InfrastructuresController"/>
        /// </summary>
        /// <param name="infrastructuresManager">Интерфейс работы с кластерами.</param>
        /// <param name="nsxManager">Интерфейс работы для NSX-T.</param>
        /// <param name="parentLogger">Родительский логгер</param>
        public ApiV1InfrastructuresController(IInfrastructuresManager infrastructuresManager, INsxManager nsxManager, IComponentLogger parentLogger)
        {
            _infrastructuresManager = infrastructuresManager;
            _nsxManager = nsxManager;
            // GetType() gives the runtime type, so a derived controller would get a child logger
            // for its own type rather than for this class.
            _logger = parentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// Возвращает типы поддерживаемых ВП
        /// </summary>
        /// <returns>Ответ с типами поддерживаемых ВП</returns>
        [HttpGet]
        [Route("infrastructureTypes")]
        [AuthorizeRoles("V1AuthPolicy", "Admin", "ValuePublisher")]
        public IActionResult GetInfrastructureTypes()
        {
            // Returns the same static instance filled by the static constructor on every call;
            // nothing is recomputed per request.
            return Ok(InfrastructureTypes);
        }

        /// <summary>
        /// Возвращает все ВП, кроме тех, кто находится в статусе Deleted.
        /// </summary>
        /// <returns>Ответ со списком найденных ВП.</returns>
        [HttpGet]
        [Route("infrastructures")]
        [AuthorizeRoles("V1AuthPolicy", "Admin", "ValuePublisher")]
        public IActionResult GetInfrastructures([FromQuery] string? svmUuid = null)
        {
            // Null, empty or whitespace svmUuid lists every adapter the manager returns; a
            // non-blank value switches the response to a single DTO instead of a collection.
            if (string.IsNullOrWhiteSpace(svmUuid))
            {
                var infrastructureAdapters = _infrastructuresManager.GetInfrastructures();
                var infrastructures = new InfrastructuresDtoV1();
                foreach (var infrastructureAdapter in infrastructureAdapters)
                {
                    // A failure while converting one adapter is logged and that item is skipped,
                    // so one broken infrastructure does not fail the whole list; the response just
                    // lacks that entry.
                    try
                    {
                        var infrastructure = GetDtoWithWarnings(infrastructureAdapter);
                        infrastructures.Items.Add(infrastructure);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, $"Cannot process infrastructure {infrastructureAdapter.Type}: {infrastructureAdapter.Address} with id {infrastructureAdapter.Id}");
                    }
                }
                return Ok(infrastructures);
            }

            // The value is parsed before any search, so a string that is not a Guid fails here
            // without touching the manager.
            var uuid = ParametersUtils.ParseGuidOrThrow(svmUuid, "svm uuid");
            // Следующий метод может бросить исключение InfrastructureWithSpecifiedMachineNotFoundException
            var infrastructureAdapterForSpecifiedMachine = FindInfrastructureWithSpecifiedMachine(uuid);
            // Unlike the list branch, a conversion error here is not caught and goes to the
            // exception filter.
            return Ok(GetDtoWithWarnings(infrastructureAdapterForSpecifiedMachine));
        }

        /// <summary>
        /// Возвращает базовую информацию о хосте (гипервизоре) для указанной машины
        /// </summary>
        /// <param name="infrastructureIdParam">Идентификатор ВП, в котором размещается гипервизор.</param>
        /// <param name="machine">На каком идентификаторе машины ищется гипервизор.</param>
        /// <returns>Ответ с базовой информацией о хосте (гипервизоре) для указанной машины.</returns>
        [HttpGet]
        [Route("infrastructures/{infrastructureIdParam}/hosts")]
        [AuthorizeRoles("V1AuthPolicy", "Admin", "ValuePublisher")]
        public IActionResult GetMachineHost([FromRoute] string infrastructureIdParam, [FromQuery] string machine)
        {
            // Both identifiers are parsed before the manager is called, so a malformed machine id
            // fails even when the infrastructure id is valid.
            var infraId = new InfrastructureId(ParametersUtils.ParseGuidOrThrow(infrastructureIdParam, "infrastructure id"));
            var machineId = ParametersUtils.ParseGuidOrThrow(machine, "machine id");
            // Resolves the infrastructure, takes its balancing view, then asks that view for the
            // host object of the machine.
            var machineHost = _infrastructuresManager
                .GetInfrastructure(infraId)
                .InfrastructureForBalancing.GetMachineHostInventoryObject(machineId);
            return Ok(machineHost.ToDto());
        }

        /// <summary>
        /// Добавляет ВП.
        /// </summary>
        /// <param name="infrastructure">ВП, которую необходимо добавить.</param>
        /// <returns>Ответ с добавленной ВП.</returns>
        [HttpPost]
        [Route("infrastructures")]
        [AuthorizeRoles("V1AuthPolicy", "Admin")]
        public IActionResult AddInfrastructure([FromBody] InfrastructureDtoV1 infrastructure)
        {
            // The create model carries the new Id, which is then used to read the stored
            // infrastructure back, so the response shows what the manager holds after adding
            // rather than an echo of the request body.
            var infrastructureCreateModel = DtoToModelConverter.ToAddModel(infrastructure, _logger);
            _infrastructuresManager.AddInfrastructure(infrastructureCreateModel);
            var infrastructureAdapter = _infrastructuresManager.GetInfrastructure(infrastructureCreateModel.Id);
            return Ok(infrastructureAdapter.InfrastructureForBalancing.Model.ToDto());
        }

        /// <summary>
        /// Обновляет ВП (с коннект-ресетом).
        /// </summary>
        /// <param name="infrastructure">ВП, которую необходимо обновить.</param>
        /// <returns>Ответ с обновленной ВП.</returns>
        [HttpPut]
        [Route("infrastructures")]
        [AuthorizeRoles("V1AuthPolicy", "Admin")]
        public IActionResult UpdateInfrastructure([FromBody] InfrastructureDtoV1 infrastructure)
        {
            // The id comes from the body, not the route, and is parsed before conversion, so a
            // malformed id fails before an update model is built.
            var uuid = ParametersUtils.ParseGuidOrThrow(infrastructure.Id, "infrastructure id");
            var infraId = new InfrastructureId(uuid);
            var infrastructureUpdateModel = DtoToModelConverter.ToUpdateModel(infrastructure, _logger);
            _infrastructuresManager.UpdateInfrastructure(infraId, infrastructureUpdateModel);
            var infrastructureAdapter = _infrastructuresManager.GetInfrastructure(infraId);
            return Ok(infrastructureAdapter.InfrastructureForBalancing.Model.ToDto());
        }

        /// <summary>
        /// Удаляет ВП (или ставит ее в статус Deleted).
        /// </summary>
        /// <param name="id">Идентификатор ВП, которую необходимо удалить.</param>
        /// <returns>Ответ с результатом удаления.</returns>
        [HttpDelete]
        [Route("infrastructures")]
        [Route("infrastructures/{id}")]
        [AuthorizeRoles("V1AuthPolicy", "Admin")]
        public IActionResult DeleteInfrastructure(string id)
        {
            // With the bare "infrastructures" route the id can only be bound from the query
            // string; when it is absent, the parser receives no value.
            var uuid = ParametersUtils.ParseGuidOrThrow(id, "infrastructure id");
            _infrastructuresManager.RemoveInfrastructure(new InfrastructureId(uuid));
            return Ok();
        }

        /// <summary>
        /// Возвращает инвентаризацию кластера.
        /// </summary>
        /// <param name="id">Идентификатор ВП.</param>
        /// <returns>Ответ с полной инвентаризацией кластера.</returns>
        [HttpGet]
        [Route("inventory")]
        [Route("inventory/{id}")]
        [AuthorizeRoles("V1AuthPolicy", "Admin", "ValuePublisher")]
        public IActionResult GetInventory(string id)
        {
            var uuid = ParametersUtils.ParseGuidOrThrow(id, "infrastructure id");
            var infrastructure = _infrastructuresManager.GetInfrastructure(new InfrastructureId(uuid));
            FullInventory fullInventory;
            // The client-IP lookup runs only for OpenStack platforms because of short-circuiting;
            // when it finds an IP the inventory is narrowed to the VM with that address, otherwise
            // the full inventory is returned.
            if (infrastructure.Type.IsOpenStackPlatform() && TryGetClientInfo(out var callerInfo))
            {
                fullInventory = infrastructure.InfrastructureForBalancing.GetFullInventoryForSpecificVm(callerInfo);
            }
            else
            {
                fullInventory = infrastructure.InfrastructureForBalancing.GetFullInventory();
            }
            return Ok(fullInventory.ToDto());

            // The assignment inside the && is always non-null, so it only serves to set the out
            // value once an IP is found; with no IP the out value stays null and the result is
            // false.
            bool TryGetClientInfo(out InventoryCallerInfo inventoryCallerInfo)
            {
                inventoryCallerInfo = null;
                return HttpContext.PropertyTryGetClientIp(out var clientIp)
                    && (inventoryCallerInfo = new InventoryCallerInfo{VmInventoryFilter = VmInventoryFilter.IpAddress, VmInventoryFilterValue = clientIp}) != null;
            }
        }

        /// <summary>
        /// Возвращает обновления инвентаризации кластера.
        /// </summary>
        /// <param name="id">Идентификатор ВП.</param>
        /// <param name="version">Последняя полученная версия инвентаризации. Если она не найдена, будет возвращена последняя полная инвентаризация.</param>
        /// <returns>Ответ с последней версией инвентаризации кластера или же со всей инвентаризацией при условии, что предыдущая версия не была найдена.</returns>
        [HttpGet]
        [Route("updates")]
        [AuthorizeRoles("V1AuthPolicy", "Admin", "ValuePublisher")]
        public IActionResult GetUpdates([FromQuery] string id, [FromQuery, ParameterMetadata(true)] int version)
        {
            // Checked before the id is parsed, so version 0 is accepted and -1 fails first;
            // ArgumentException falls to the filter's default branch.
            if (version < 0)
            {
                throw new ArgumentException("'version' must be greater or equal than 0", nameof(version));
            }
            var uuid = ParametersUtils.ParseGuidOrThrow(id, "infrastructure id");
            var infrastructure = _infrastructuresManager.GetInfrastructure(new InfrastructureId(uuid));
            Updates updates;
            // Same selection rule as GetInventory: a per-VM update stream for OpenStack callers
            // whose IP is known, the general stream otherwise.
            if (infrastructure.Type.IsOpenStackPlatform() && TryGetClientInfo(out var callerInfo))
            {
                updates = infrastructure.InfrastructureForBalancing.GetInventoryUpdatesForSpecificVm(version, callerInfo);
            }
            else
            {
                updates = infrastructure.InfrastructureForBalancing.GetInventoryUpdates(version);
            }
            return Ok(updates.ToDto());

            // Same helper as in GetInventory; the out value is set only when the client IP is
            // available.
            bool TryGetClientInfo(out InventoryCallerInfo inventoryCallerInfo)
            {
                inventoryCallerInfo = null;
                return HttpContext.PropertyTryGetClientIp(out var clientIp)
                       && (inventoryCallerInfo = new InventoryCallerInfo { VmInventoryFilter = VmInventoryFilter.IpAddress, VmInventoryFilterValue = clientIp }) != null;
            }
        }

        /// <summary>
        /// Only connected infrastructures are searched, in the order the manager returns them, and
        /// the first one containing the machine is returned, so a later match is never considered.
        /// </summary>
        private IInfrastructureAdapter FindInfrastructureWithSpecifiedMachine(Guid uuid)
        {
            foreach (var infrastructure in _infrastructuresManager.GetInfrastructures()
                         .Where(i => i.InfrastructureForBalancing.IsConnected))
            {
                if (infrastructure.InfrastructureForBalancing.IsContainsMachine(uuid))
                {
                    // Ускоряем вычисление svm_id для инвентаризации при первом запросе
                    (infrastructure.InfrastructureForBalancing as IOpenStackActiveInfrastructure)?.AddSvmIdToCache(uuid);
                    return infrastructure;
                }
            }
            // Reached when no connected infrastructure reports the machine, including when none
            // are connected.
            throw new InfrastructureWithSpecifiedMachineNotFoundException(uuid.ToString());
        }

        /// <summary>
        /// Builds the DTO from the model and attaches warnings only when an NSX connection exists,
        /// is not null and carries a warning; in every other case Warnings is left as ToDto
        /// produced it.
        /// </summary>
        private InfrastructureDtoV1 GetDtoWithWarnings(IInfrastructureAdapter infrastructure)
        {
            var infrastructureDto = infrastructure.InfrastructureForBalancing.Model.ToDto();
            if (_nsxManager.TryGetNsxConnectionForInfrastructure(infrastructure.Id, out var connection) && connection != null)
            {
                if (connection.ConnectionWarning.HasValue)
                {
                    // At most one warning is reported, the single ConnectionWarning value of the
                    // connection.
                    infrastructureDto.Warnings = new InfrastructureWarningsDtoV1
                    {
                        Items = new()
                        {
                            new InfrastructureWarningDtoV1
                            {
                                WarningType = connection.ConnectionWarning.Value.ToDto()
                            }
                        }
                    };
                }
            }
            return infrastructureDto;
        }

        /// <summary>
        /// Shared by all controller instances and never modified after the static constructor fills
        /// it.
        /// </summary>
        private static readonly InfrastructureTypesDtoV1 InfrastructureTypes;

        /// <summary>
        /// Runs once before the type is first used; it copies every string value from the type
        /// mapping, the same list the DTO validator prints when a type is rejected.
        /// </summary>
        static ApiV1InfrastructuresController()
        {
            InfrastructureTypes = new InfrastructureTypesDtoV1();
            foreach (var infrastructureType in DtoMappings.DtoToInfrastructureType.GetAllStringValues())
            {
                InfrastructureTypes.Items.Add(infrastructureType);
            }
        }
    }

    /// <inheritdoc />
    public sealed class ApiV1InfrastructuresControllerExceptionFilterAttribute
        : AspNet.WebApi.Core.Extension.Xml.XmlViisExceptionFilterAttribute
    {
        /// <inheritdoc />
        public ApiV1InfrastructuresControllerExceptionFilterAttribute(IComponentLogger parentLogger)
            : base(parentLogger.CreateChildLogger(typeof(ApiV1InfrastructuresControllerExceptionFilterAttribute)))
        { }

        /// <inheritdoc />
        protected override System.Net.Http.HttpResponseMessage CreateErrorContent(Exception e)
        {
            // The first matching arm wins: the two infrastructure exceptions carry specific error
            // codes, the four grouped types become BadRequest without a code, and anything else
            // becomes InternalServerError.
            return e switch
            {
                InfrastructureAlreadyExistsException ex => ErrorContent(System.Net.HttpStatusCode.Conflict, ErrorResponse.ErrorCode.VIRINF_InfrastuctureAlreadyExists, ex),
                InfrastructureNotFoundException ex => ErrorContent(System.Net.HttpStatusCode.NotFound, ErrorResponse.ErrorCode.VIRINF_InfrastructureNotFound, ex),
                MandatoryParameterIsNotSpecifiedException _
                    or InvalidParameterFormatException _
                    or ErrorResponse.HandlerException _
                    or VirtualizationException _ => ErrorContent(System.Net.HttpStatusCode.BadRequest, e),
                _ => ErrorContent(System.Net.HttpStatusCode.InternalServerError, e)
            };
        }
    }
}
