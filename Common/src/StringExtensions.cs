namespace Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// The same hex text as <see cref="Utils.GetSha256Hash(string)"/>.
        /// </summary>
        public static string GetSha256Hash(this string subject)
        {
            return Utils.GetSha256Hash(subject);
        }
    }
}
