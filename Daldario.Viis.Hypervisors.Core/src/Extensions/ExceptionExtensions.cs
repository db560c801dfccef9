/*
 * Turns an exception into multi-line text by reflecting over its public properties and recursing
 * into inner exceptions. ExceptionOptions supplies the indent, the nesting level and whether null
 * values are written.
 */
using System;
using System.Linq;
using System.Text;

namespace Daldario.Viis.Hypervisors.Core.Extensions
{
    /// <summary>
    /// Writes an exception for the logs: its type, its readable properties (name: value, one a
    /// line) and its inner exceptions, each level indented further, as <see cref="ExceptionOptions"/>
    /// say.
    /// </summary>
    public static class ExceptionExtensions
    {
        public static string ToDetailedString(this Exception exception) => exception.ToDetailedString(ExceptionOptions.Default);

        public static string ToDetailedString(this Exception exception, ExceptionOptions options)
        {
            var text = new StringBuilder().AppendLine($"{options.Indent}{exception.GetType().FullName}");
            // Indexers are skipped because GetValue needs index arguments. InnerException is
            // skipped here because the recursion below writes it. Sorting by name keeps the output
            // order stable.
            foreach (var property in exception.GetType().GetProperties()
                         .Where(property => property.GetIndexParameters().Length == 0 && property.Name != nameof(Exception.InnerException))
                         .OrderBy(property => property.Name))
            {
                object? value;
                // A throwing getter is caught and written as the caught exception's type name in
                // angle brackets, so one property cannot stop the whole text.
                try
                {
                    value = property.GetValue(exception);
                }
                catch (Exception propertyException)
                {
                    value = $"<{propertyException.GetType().Name}>";
                }

                if (value != null || !options.OmitNullProperties)
                {
                    text.AppendLine($"{options.Indent}{property.Name}: {value}");
                }
            }

            if (exception.InnerException != null)
            {
                // The inner exception gets options one level deeper, so each nesting level is
                // indented further than its parent.
                text.Append(exception.InnerException.ToDetailedString(new ExceptionOptions(options, options.CurrentIndentLevel + 1)));
            }

            return text.ToString();
        }
    }
}
