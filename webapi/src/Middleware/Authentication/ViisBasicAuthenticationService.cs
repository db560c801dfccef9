/*
 * Authenticates Basic credentials against the stored users. It decodes the user name and password
 * from the Authorization header, looks up the user and compares a salted SHA-256 hash. Both
 * failure paths wait a random one to three seconds before returning null. It runs only when the
 * header scheme is exactly Basic.
 */
using System;
using System.Text;
using Common;
using Common.ErrorHandling;
using Daldario.VIIS.Logging;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using Users.Interfaces;

namespace webapi.Middleware.Authentication
{
  /// <summary>
  /// Реализация сервиса аутентификации VIIS с помощью схемы Basic.
  /// </summary>
  public sealed class ViisBasicAuthenticationService : ViisAuthenticationServiceBase, IViisBasicAuthenticationService
  {
    private readonly IUsersDataProvider _usersProvider;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="usersProvider">Провайдер пользователей.</param>
    /// <param name="parentLogger">Объект логирования.</param>
    public ViisBasicAuthenticationService(IUsersDataProvider usersProvider, IComponentLogger parentLogger)
      : base(parentLogger.CreateChildLogger(typeof(ViisBasicAuthenticationService)))
    {
      Invariant.IsNotNull(usersProvider);
      _usersProvider = usersProvider;
    }

    private bool _isBasicAuthScheme
    {
      get { return AuthScheme == "Basic"; }
    }

    /// <summary>
    /// Не выполняем аутентификацию, если схема не Basic.
    /// </summary>
    protected override bool CheckCondition()
    {
      return _isBasicAuthScheme;
    }

    protected override string[] ChallengeMethods
    {
      get { return new string[] { "Basic" }; }
    }

    /// <summary>
    /// Выполняет процесс аутентификации пользователя по заголовку авторизации.
    /// </summary>
    /// <returns>Аутентифицированный пользователь.</returns>
    protected override User Authenticate()
    {
      var parameter = AuthParameters ?? string.Empty;
      // A missing parameter becomes empty, decodes to an empty string and yields a single part, so
      // the method returns null. Text that is not Base64 makes FromBase64String throw. The split
      // stops at the first colon, so "alice:pa:ss" gives the name "alice" and the password
      // "pa:ss".
      var credentials = Encoding.ASCII.GetString(Convert.FromBase64String(parameter)).Split(AuthorizationHeaderCredentialSeparator, 2);
      if (credentials.Length != 2)
      {
        return null;
      }

      var username = credentials[0];
      var password = credentials[1];

      var user = _usersProvider.GetUser(username);
      if (user == null)
      {
        Logger.Warn(LogPrefix + ": No such user exist: " + username);
        // An unknown user and a wrong password both sleep, so the two failures take similar time.
        SleepForRandomValueToPreventPasswordBruteforcing();
        return null;
      }

      if (!ValidateUser(user, password))
      {
        Logger.Warn(LogPrefix + ": Cannot authenticate user " + username);
        SleepForRandomValueToPreventPasswordBruteforcing();
        return null;
      }

      Logger.Debug(LogPrefix + ": User " + username + " has been authenticated");
      return user;
    }

    private bool ValidateUser(User user, string password)
    {
      // Hashes the password followed by the salt, and compares the result with the stored hash
      // ignoring case.
      return String.Compare(
        Utils.GetSha256Hash(password + user.Salt), user.SaltedPasswordHash,
        StringComparison.OrdinalIgnoreCase) == 0;
    }

    private void SleepForRandomValueToPreventPasswordBruteforcing()
    {
      // NextDouble is in [0, 1), so the delay is in [1, 3) seconds; for example, 0.25 gives 1.5.
      // Thread.Sleep blocks the request thread for that long.
      var sleepTime = 1 + 2 * new Random().NextDouble();
      Logger.Debug($"{LogPrefix}: Will sleep for {sleepTime} seconds to prevent password bruteforcing");
      System.Threading.Thread.Sleep(TimeSpan.FromSeconds(sleepTime));
    }

    private static readonly char[] AuthorizationHeaderCredentialSeparator = new char[]
    {':'};
  }
}
