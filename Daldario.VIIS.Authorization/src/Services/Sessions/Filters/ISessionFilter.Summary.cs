using Daldario.VIIS.Authorization.Models;

namespace Daldario.VIIS.Authorization.Services.Sessions.Filters;

/// <summary>
/// A session passes when CheckCondition returns true.
/// </summary>
public partial interface ISessionFilter
{
}
