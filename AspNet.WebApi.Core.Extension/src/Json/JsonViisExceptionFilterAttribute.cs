namespace AspNet.WebApi.Core.Extension.Json
{
	using Daldario.VIIS.Logging;
	using Daldario.VIIS.Serialization;

	/// <summary>
	/// Атрибут для фильтрации исключений, пробрасываемых контроллерами,
	/// получающими и возвращающими JSON формат.
	/// В случае возникновения ошибки возвращается HttpResponseMessage в формате JSON.
	/// </summary>
	public abstract class JsonViisExceptionFilterAttribute : ViisExceptionFilterAttributeBase
	{
		/// <summary>
		/// Fixes the serializer to JSON, so every error body from derived filters is JSON.
		/// </summary>
		public JsonViisExceptionFilterAttribute(IComponentLogger logger) : base(logger, new JsonSerializer()) { }
	}
}
