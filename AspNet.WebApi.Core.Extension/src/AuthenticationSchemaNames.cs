/*
 * Holds the names of five authentication schemes as string constants, so each name is spelled in
 * one place wherever code refers to it.
 */
namespace AspNet.WebApi.Core.Extension
{
	public static class AuthenticationSchemaNames
	{
		public const string SessionTokenAuthentication = "SessionTokenAuthentication";
		public const string WindowsAuthentication = "WindowsAuthentication";
		public const string BasicAuthentication = "BasicAuthentication";
		public const string GuestAuthentication = "GuestAuthentication";
		public const string RefreshTokenAuthentication = "RefreshTokenAuthentication";
	}
}
