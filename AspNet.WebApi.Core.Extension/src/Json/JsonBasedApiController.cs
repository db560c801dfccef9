namespace AspNet.WebApi.Core.Extension.Json
{
	using Common.Attributes;
	using Microsoft.AspNetCore.Mvc;

	/// <summary>
	/// Базовый контроллер для WebApi сервисов с сериализацией и десериализацией в формате JSON
	/// </summary>
	[Produces("application/json")]
	[SupportedConsumeMediaTypes("application/json")]
	public class JsonBasedApiController : ApiControllerBase
	{
	}
}
