/*
 * Named error code constants for comparing against codes in API error responses.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute
{
    public static class KnownErrorCodes
    {
        /// <summary>
        /// These are strings, so compare them as text, not as numbers.
        /// </summary>
        public const string InvalidCredentials = "10100103";
        public const string InsufficientPermissions = "10000003";
        public const string NotLoggedIn = "10000002";
        public const string CannotCancelCompletedTask = "10800002";
        public const string AccountIsLocked = "10100116";
        public const string ToolsAlreadyMounted = "10300038";
        public const string ToolsAlreadyUnmounted = "10300039";
        public const string ToolsIsNotAvaliableForCurrentOSType = "10300810";
    }
}
