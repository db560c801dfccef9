/*
 * Formatting settings for rendering exceptions with indentation. The public part sets spaces per
 * level and whether null properties are omitted. The internal level counter and constructor let
 * nested output copy these settings one level deeper.
 */
namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    public struct ExceptionOptions
    {
        internal ExceptionOptions(ExceptionOptions options, int currentIndent)
        {
            CurrentIndentLevel = currentIndent;
            IndentSpaces = options.IndentSpaces;
            OmitNullProperties = options.OmitNullProperties;
        }

        public int IndentSpaces { get; set; }

        public bool OmitNullProperties { get; set; }

        public static readonly ExceptionOptions Default = new ExceptionOptions
                                                          {
                                                              CurrentIndentLevel = 0,
                                                              IndentSpaces = 4,
                                                              OmitNullProperties = true,
                                                          };

        /// <summary>
        /// Width is spaces times level, e.g. 4 * 2 gives 8 spaces; a struct created with default
        /// has 0 spaces and so no indentation.
        /// </summary>
        internal string Indent => new string(' ', IndentSpaces * CurrentIndentLevel);

        internal int CurrentIndentLevel { get; set; }
    }
}
