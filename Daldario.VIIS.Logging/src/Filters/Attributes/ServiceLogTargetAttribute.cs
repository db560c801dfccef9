namespace Daldario.VIIS.Logging.Filters.Attributes;

/// <summary>
/// Marks a class or method whose messages belong to the NLog target "ServiceLog".
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ServiceLogTargetAttribute : Attribute
{
}
