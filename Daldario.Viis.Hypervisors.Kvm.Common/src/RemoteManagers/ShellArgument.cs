namespace Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers
{
    /// <summary>
    /// Used for every path and value placed into remote shell commands in these managers.
    /// </summary>
    internal static class ShellArgument
    {
        /// <summary>
        /// Wraps the value in single quotes so that the shell treats it as one literal argument.
        /// </summary>
        public static string Quote(object value)
        {
            // A null value becomes an empty quoted argument; each embedded quote closes the
            // string, adds an escaped quote and reopens it, so "a'b" becomes 'a'\''b'.
            return "'" + (value?.ToString() ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
