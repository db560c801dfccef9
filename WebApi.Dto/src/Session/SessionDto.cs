namespace WebApi.Dto.Session;

/// <summary>
/// One session in SessionsListDto and SessionTokensDto. No line of the code fills or reads a member
/// of it, so it holds none.
/// </summary>
public class SessionDto
{
}
