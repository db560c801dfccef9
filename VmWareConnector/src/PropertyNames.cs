namespace VmWareConnector;

/// <summary>
/// Names of managed object properties, grouped by the type that has them.
/// </summary>
public static class PropertyNames
{
    public static class ManagedEntity
    {
        public const string Parent = "parent";

        public const string EffectiveRole = "effectiveRole";
    }

    public static class Task
    {
        public const string Info = "info";
    }
}
