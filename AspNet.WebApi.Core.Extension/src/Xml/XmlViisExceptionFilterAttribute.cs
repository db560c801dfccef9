namespace AspNet.WebApi.Core.Extension.Xml
{
	using Daldario.VIIS.Logging;
	using Daldario.VIIS.Serialization;

	/// <summary>
	/// Атрибут для фильтрации исключений, пробрасываемых контроллерами,
	/// получающими и возвращающими XML формат.
	/// В случае возникновения ошибки возвращается HttpResponseMessage в формате XML.
	/// </summary>
	public abstract class XmlViisExceptionFilterAttribute : ViisExceptionFilterAttributeBase
	{
		/// <summary>
		/// Fixes the serializer to XML, so every error body from derived filters is XML.
		/// </summary>
		public XmlViisExceptionFilterAttribute(IComponentLogger logger) : base(logger, new XmlSerializer()) { }
	}
}
