// Stand-in for the XenAPI client library (not served by any registry): references to host objects and
// the reading of the records the host sends. Written from the project's callers.
using System.Globalization;

namespace XenAPI;

/// <summary>
/// Base of the classes whose objects the host keeps and names by opaque references.
/// </summary>
public abstract class XenObject<T> where T : XenObject<T>
{
}

/// <summary>
/// A host object's opaque reference, e.g. "OpaqueRef:5e1c...". "OpaqueRef:NULL" names no object.
/// </summary>
public class XenRef<T> where T : XenObject<T>
{
    private XenRef(string opaqueRef)
    {
        opaque_ref = opaqueRef;
    }

    public string opaque_ref { get; }

    public static XenRef<T> Create(string opaqueRef) => new(opaqueRef);

    public override bool Equals(object? obj) => obj is XenRef<T> other && other.opaque_ref == opaque_ref;

    public override int GetHashCode() => opaque_ref.GetHashCode();

    public override string ToString() => opaque_ref;
}

/// <summary>
/// Reads the fields of a record (an XML-RPC struct). 64-bit numbers come as strings, as XML-RPC
/// integers have 32 bits; enums come as their names.
/// </summary>
internal sealed class Record
{
    private readonly Dictionary<string, object?> _fields;

    public Record(object? value)
    {
        _fields = (Dictionary<string, object?>)value!;
    }

    public string String(string name) => _fields.GetValueOrDefault(name)?.ToString() ?? string.Empty;

    public bool Bool(string name) => _fields.GetValueOrDefault(name) is true;

    public long Long(string name) => long.Parse(String(name) is { Length: > 0 } text ? text : "0", CultureInfo.InvariantCulture);

    public XenRef<T> Ref<T>(string name) where T : XenObject<T> => XenRef<T>.Create(String(name));

    public List<XenRef<T>> Refs<T>(string name) where T : XenObject<T> => ToRefs<T>(_fields.GetValueOrDefault(name));

    public Dictionary<string, string> Map(string name) => ToMap(_fields.GetValueOrDefault(name));

    public static List<XenRef<T>> ToRefs<T>(object? value) where T : XenObject<T> =>
        ((object?[]?)value ?? Array.Empty<object?>()).Select(item => XenRef<T>.Create(item?.ToString() ?? string.Empty)).ToList();

    public static Dictionary<string, string> ToMap(object? value) =>
        ((Dictionary<string, object?>?)value ?? new Dictionary<string, object?>())
        .ToDictionary(field => field.Key, field => field.Value?.ToString() ?? string.Empty);

    public static TEnum Enum<TEnum>(object? value) where TEnum : struct, System.Enum =>
        System.Enum.TryParse<TEnum>(value?.ToString(), true, out var parsed) ? parsed : default;
}
