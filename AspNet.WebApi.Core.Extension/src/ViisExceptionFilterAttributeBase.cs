namespace AspNet.WebApi.Core.Extension
{
	using ErrorResponse;
	using Daldario.VIIS.Logging;
	using Daldario.VIIS.Serialization;
	using Microsoft.AspNetCore.Mvc.Filters;
	using NHibernate;
	using System;
	using System.Net;
	using System.Net.Http;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Базовый атрибут для фильтрации исключений, пробрасываемых контроллерами (UC2 и UC3)
	/// </summary>
	public abstract class ViisExceptionFilterAttributeBase : ExceptionFilterAttribute
	{
		protected readonly IComponentLogger Logger;

		private readonly ISerializer _serializer;
		/// <summary>
		/// Maps a known exception to a specific response; returning null falls back to a generic
		/// 500.
		/// </summary>
		protected abstract HttpResponseMessage CreateErrorContent(Exception e);

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="logger">Логгер</param>
		/// <param name="serializer">Сериализатор</param>
		protected ViisExceptionFilterAttributeBase(IComponentLogger logger, ISerializer serializer)
		{
			Logger = logger;
			_serializer = serializer;
		}

		/// <summary>
		/// При обработке исключений для сервиса логируем ошибки с уровнем ERROR.
		/// </summary>
		/// <param name="context">Контекст обработки исключения.</param>
		public override void OnException(ExceptionContext context)
		{
			// Skips exceptions that an earlier filter already handled, so that no second response
			// or log entry is written.
			if (context.ExceptionHandled) return;
			LogException(context);
			// Subclasses may return null to decline, and then a generic 500 error body is used.
			var responseMessage = CreateErrorContent(context.Exception) ?? ErrorContent(HttpStatusCode.InternalServerError, context.Exception);
			context.Result = new HttpResponseMessageResult(responseMessage);
			// Marks the exception as handled, so MVC uses the result set above instead of
			// rethrowing.
			context.ExceptionHandled = true;
		}

		/// <summary>
		/// Возвращает объект HttpResponseMessage с выставленным кодом ошибки.
		/// Код при этом выбирается из списка enum ErrorCode.
		/// </summary>
		/// <param name="statusCode">Код HTTP-статуса для возврата.</param>
		/// <param name="e">Причиное исключение (по возможности).</param>
		protected HttpResponseMessage ErrorContent(HttpStatusCode statusCode, Exception e)
		{
			return new HttpResponseMessage(statusCode) { Content = _serializer.SerializeToHttpContent(
				ErrorResponseHelper.CreateErrorDto(e, statusCode))};
		}


		/// <summary>
		/// Возвращает объект HttpResponseMessage с выставленным кодом ошибки.
		/// </summary>
		/// <param name="statusCode">Код HTTP-статуса для возврата.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="e">Причиное исключение (по возможности).</param>
		protected HttpResponseMessage ErrorContent(HttpStatusCode statusCode, ErrorCode code, Exception e)
		{
			return new HttpResponseMessage(statusCode) { Content = _serializer.SerializeToHttpContent(
				ErrorResponseHelper.CreateErrorDto(code, e, statusCode)) };
		}

		/// <summary>
		/// Логирует исключение.
		/// </summary>
		/// <param name="context">Контекст обработки исключения.</param>
		protected virtual void LogException(ExceptionContext context)
		{
			string exceptionText = context.Exception.ToString();
			string exceptionMessage = context.Exception.Message;
			if (context.Exception is NHibernate.Exceptions.GenericADOException)
			{
				// Greedy match: everything from the first to the last square bracket is replaced,
				// hiding SQL and parameter detail from the log.
				var regex = new Regex("\\[.+\\]", RegexOptions.CultureInvariant);
				exceptionText = regex.Replace(exceptionText, "<REPLACED>");
				exceptionMessage = regex.Replace(exceptionMessage, "<REPLACED>");
			}

			// Logs the message separately, since the database exception text may have had its
			// detail replaced.
			Logger.Error("VIISLA EXCEPTION: " + exceptionMessage + ", " + exceptionText);
		}
	}
}
