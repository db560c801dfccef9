/*
 * Holds FusionCompute error code strings that are compared with FcException.Code; the facade maps
 * three of them to access-denied errors.
 */
using Daldario.Virtualization.Huawei.Dto;

namespace Daldario.Virtualization.Huawei
{
    public static class KnownErrorCodes
    {
        public const string InvalidCredentials = @"10100103";

        public const string InsufficientPermissions = @"10000003";

        public const string NotLoggedIn = @"10000002";

        public const string AccountIsLocked = @"10100116";
    }
}
