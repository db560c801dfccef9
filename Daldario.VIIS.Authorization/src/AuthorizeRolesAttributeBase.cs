/*
 * Acts as an MVC authorization filter that lets a request through when the current user is in any
 * of the given roles, and otherwise sets an error result that stops the action from running. A
 * user carrying the internal anonymous claim gets 401 Unauthorized, and every other user gets 403
 * Forbidden. A derived attribute fixes the content type used to write the error body. Challenge
 * strings stored in HttpContext.Items under "Challenge" are sent back in the WWW-Authenticate
 * header.
 */
using Daldario.VIIS.Authorization.Xml;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using System.Linq;
using System.Net;
using ErrorResponse;

namespace Daldario.VIIS.Authorization
{
    public abstract class AuthorizeRolesAttributeBase : AuthorizeAttribute, IAuthorizationFilter
    {
        #region Fields

        private readonly string _errorContentType;
        private readonly string[] _roles;

        #endregion

        #region Properties

        public string[] Roles => _roles;

        #endregion

        #region Constructor

        public AuthorizeRolesAttributeBase(string authPolicy, string errorContentType, params string[] roles)
            : base(authPolicy)
        {
            _errorContentType = errorContentType;
            // ToArray copies the params array, so the caller changing its array later does not
            // change the roles checked here.
            _roles = roles.ToArray();
        }

        #endregion

        #region Methods

        public void OnAuthorization(AuthorizationFilterContext context)
        {
            // The role check uses IsInRole as a method group. An empty role list makes Any false,
            // so every request is rejected.
            if (_roles.Any(context.HttpContext.User.IsInRole))
            {
                return;
            }

            ObjectResult requestResult = null;
            
            if (InternalAnonymousUserUtils.IsInternalAnonymousUser(context.HttpContext.User))
            {
                requestResult = new UnauthorizedObjectResult(ErrorResponseHelper.CreateErrorDto(HttpStatusCode.Unauthorized));
            }
            else
            {
                requestResult = new ObjectResult(ErrorResponseHelper.CreateErrorDto(HttpStatusCode.Forbidden));
                requestResult.StatusCode = 403;
            }
            
            // Clearing first leaves _errorContentType as the only allowed format for the error
            // body.
            requestResult.ContentTypes.Clear();
            requestResult.ContentTypes.Add(_errorContentType);
            context.Result = requestResult;

            // The Items entry must be a string[]; any other type makes this cast throw.
            string[] challenge = context.HttpContext.Items.ContainsKey("Challenge")
                    ? (string[])context.HttpContext.Items["Challenge"]
                    : null;
            if (challenge != null && challenge.Any())
            {
                context.HttpContext.Response.Headers.Add(HeaderNames.WWWAuthenticate, new StringValues(challenge));
            }
        }

        #endregion
    }
}
