namespace AspNet.WebApi.Core.Extension
{
	using ErrorResponse;
	using Microsoft.AspNetCore.Authorization;
	using Microsoft.AspNetCore.Mvc;
	using System;
	using System.Net;

	/// <summary>
	/// Базовый контроллер для WebApi сервисов в VIIS.
	/// Здесь выставляются базовые настройки для WebApi метода.
	/// </summary>
	[Authorize]
	public abstract class ApiControllerBase : ControllerBase
	{
		/// <summary>
		/// Возвращает объект ErrorResponse с выставленным кодом ошибки.
		/// </summary>
		/// <param name="statusCode">Код HTTP-статуса для возврата.</param> 
		protected IActionResult ErrorContent(HttpStatusCode statusCode)
		{
			// The body is always an error DTO built from the status alone, so clients see one
			// error shape.
			return StatusCode((int)statusCode, ErrorResponseHelper.CreateErrorDto(statusCode));
		}

		/// <summary>
		/// Возвращает объект ErrorResponse с выставленным кодом ошибки. 
		/// </summary>
		/// <param name="statusCode">Код HTTP-статуса для возврата.</param>
		/// <param name="code">Код ошибки.</param>
		/// <param name="e">Причиное исключение (по возможности).</param> 
		protected IActionResult ErrorContent(HttpStatusCode statusCode, ErrorCode code, Exception e)
		{
			// Passes the specific error code and cause exception, so the body can describe the
			// failure beyond the HTTP status.
			return StatusCode((int)statusCode, ErrorResponseHelper.CreateErrorDto(code, e, statusCode));
		}
	}
}
