namespace AspNet.WebApi.Core.Extension.Xml
{
	using Common.Attributes;
	using Microsoft.AspNetCore.Mvc;

	/// <summary>
	/// Базовый контроллер для WebApi сервисов с сериализацией и десериализацией в формате XML
	/// </summary>
	[Produces("application/xml")]
	[SupportedConsumeMediaTypes("application/xml")]
	public class XmlBasedApiController : ApiControllerBase
	{
	}
}
