using System.Threading.Tasks;
using Daldario.VIIS.Authorization.Jwt.Models;
using Microsoft.IdentityModel.Tokens;

namespace Daldario.VIIS.Authorization.Jwt.Services.Interfaces;

/// <summary>
/// Сервис, создающий JWT-токены
/// </summary>
public interface ITokenService
{
    /// <summary>
    /// Создает access-token
    /// </summary>
    /// <param name="tokenParams">Параметры access-токена</param>
    public AccessToken CreateAccessToken(CreateAccessTokenParameters tokenParams);

    /// <summary>
    /// Создает refresh-token, который может быть использован для получения новой токен-пары 
    /// </summary>
    /// <param name="tokenParams">Параметры refresh-токена</param>
    public RefreshToken CreateRefreshToken(CreateRefreshTokenParameters tokenParams);

    /// <summary>
    /// Декодирует JWT-токен
    /// </summary>
    /// <param name="token">Токен сессии</param>
    public Task<TokenValidationResult> ReadAccessToken(string token);

    /// <summary>
    /// Декодирует refresh-token
    /// </summary>
    /// <param name="token">Токен обновления</param>
    public Task<TokenValidationResult> ReadRefreshToken(string token);
}
