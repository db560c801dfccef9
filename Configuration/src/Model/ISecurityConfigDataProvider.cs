namespace Configuration.Model
{
    /// <summary>
    /// Any flag name found in the string is enabled, so several flags can be combined in one value.
    /// </summary>
    public interface ISecurityConfigDataProvider
    {
        /// <summary>
        /// Gets or sets a string containing a list of security flags that we want to enable.
        /// The flag is enabled if it containes in this string. It can be combined with other security flags.
        /// </summary>
        string SecurityFlags { get; set; }
    }
}
