/*
 * Builds trace messages that list values under the names of the expressions that produced them.
 */
using System.Linq.Expressions;

namespace Daldario.VIIS.Logging;

public static class LoggerExtensions
{
    public static string GetCallerName(string callerName) => callerName;

    /// <summary>
    /// Writes at trace level the message followed by each parameter as "name=value"; the
    /// expressions are evaluated only when trace is enabled.
    /// </summary>
    public static void TraceMessageWithParameters(this IComponentLogger logger, string message,
        params Expression<Func<object?>>[] parameterExpressions)
    {
        if (!logger.TraceEnabled)
        {
            return;
        }

        logger.Trace(FormatParameters(message, parameterExpressions));
    }

    internal static string FormatParameters(string message, Expression<Func<object?>>[] parameterExpressions)
    {
        // Each expression is compiled and invoked lazily, inside string.Join; a null result is
        // written as "null".
        var parameters = parameterExpressions.Select(x => $"{GetParameterName(x)}={x.Compile()() ?? "null"}");
        // With no expressions the message is returned alone, with no trailing space.
        return parameterExpressions.Length == 0 ? message : $"{message} {string.Join(", ", parameters)}";
    }

    private static string GetParameterName(Expression<Func<object?>> expression)
    {
        // A value-type member is boxed to object, so the lambda body is a Convert node; unwrapping
        // it reaches the member.
        var body = expression.Body is UnaryExpression { NodeType: ExpressionType.Convert } convert
            ? convert.Operand
            : expression.Body;
        // () => user.Name with Name "bob" gives "Name=bob"; a body that is not a member access,
        // such as a + b, gives its expression text.
        return body is MemberExpression member ? member.Member.Name : body.ToString();
    }
}
