/*
 * Holds one shared timeout, ten minutes (10 * 60 * 1000 ms), for refreshing connection state.
 */
namespace Daldario.Viis.Hypervisors.VmWare
{
	public static class ConnectionDefaults
	{
		public const int RefreshConnectionStateTimeoutMilliseconds = 10 * 60 * 1000;
	}
}
