/*
 * Writes a prepared HttpResponseMessage to the ASP.NET Core response when MVC executes the result.
 * The status code and content headers are set first, and then the body stream is copied and
 * flushed.
 */
namespace AspNet.WebApi.Core.Extension
{
	using Microsoft.AspNetCore.Mvc;
	using System;
	using System.Net.Http;
	using System.Threading.Tasks;

	/// <summary>
	/// ActionResult, использующий HttpResponseMessage.
	/// Используется в ExceptionFilters, чтобы возвращать ошибку в виде тела запроса.
	/// </summary>
	public class HttpResponseMessageResult : IActionResult
	{
		private readonly HttpResponseMessage _responseMessage;

		public HttpResponseMessageResult(HttpResponseMessage responseMessage)
		{
			_responseMessage = responseMessage;
		}

		#region Реализация IActionResult

		public async Task ExecuteResultAsync(ActionContext context)
		{
			context.HttpContext.Response.StatusCode = (int) _responseMessage.StatusCode;
			// Content and its ContentType header are read without checks, so the message must
			// carry content with a content type set.
			context.HttpContext.Response.ContentType = _responseMessage.Content.Headers.ContentType.ToString();
			context.HttpContext.Response.ContentLength = _responseMessage.Content.Headers.ContentLength;

			using var content = await _responseMessage.Content.ReadAsStreamAsync();
			await content.CopyToAsync(context.HttpContext.Response.Body);
			await context.HttpContext.Response.Body.FlushAsync();
		}

		#endregion
	}
}
