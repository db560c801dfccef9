/*
 * Converts an MVC action result into an HttpResponseObject. Only the status code is kept, plus the
 * value for object results, and any other result type is rejected.
 */
namespace AspNet.WebApi.Core.Extension
{
	using Common.ErrorHandling;
	using Microsoft.AspNetCore.Mvc;
	using System;

	using System.Net;
	using Common;
	using HttpUtilities;

	/// <summary>
	/// Расширения для ActionResult 
	/// </summary>
	public static class ActionResultExtensions
	{
		/// <summary>
		/// Записать ActionResult модели объект модели HttpResponseObject
		/// </summary>
		public static HttpResponseObject ToHttpResponseObject(this IActionResult actionResult)
		{
			Invariant.IsNotNull(actionResult, "Action result is empty");
			if(actionResult is StatusCodeResult statusCodeResult)
			{
				return new HttpResponseObject((HttpStatusCode)statusCodeResult.StatusCode);
			}

			if(actionResult is ObjectResult objectResult)
			{
				// ObjectResult.StatusCode may be null, so it is cast to a nullable status instead
				// of being forced to a value.
				return new HttpResponseObject((HttpStatusCode?)objectResult.StatusCode, objectResult.Value);
			}

			throw new ArgumentException($"Current derived type of {nameof(IActionResult)} is not supported: {actionResult.GetType().FullName}. Add this one for processing");
		}
	}
}
