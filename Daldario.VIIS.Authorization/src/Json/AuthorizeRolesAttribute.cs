using Microsoft.AspNetCore.Mvc;

namespace Daldario.VIIS.Authorization.Json;

/// <summary>
/// Атрибут авторизации для контроллеров и экшенов, выдающих результат в json-формате.
/// </summary>
public class AuthorizeRolesAttribute : AuthorizeRolesAttributeBase
{
    /// <summary>
    /// Атрибут авторизации для контроллеров и экшенов, выдающих результат в json-формате.
    /// </summary>
    /// <param name="roles">Набор ролей пользователя, которым разрешен доступ к контроллеру или экшенну</param>
    public AuthorizeRolesAttribute(string authPolicy, params string[] roles)
        : base(authPolicy, errorContentType: "application/json", roles: roles)
    { }
}
