/*
 * Holds the two-dash prefix that marks a token as an argument name.
 */
namespace Utilities.CommandLine
{
	public static class Constants
	{
		public const string ArgumentPrefix = "--";
	}
}
