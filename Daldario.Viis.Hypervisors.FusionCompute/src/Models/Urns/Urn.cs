/*
 * Parses colon-separated resource identifiers and checks that the second-to-last segment names the
 * object type each subclass expects. Instances keep the original string and its split segments.
 * Two instances are equal when their full strings are equal, whatever their subclass.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

/// <summary>
/// Универсальный ресурсный маркер (УРН)
/// </summary>
/// <remarks> https://forum.huawei.com/enterprise/ru/%D0%A3%D0%BD%D0%B8%D0%B2%D0%B5%D1%80%D1%81%D0%B0%D0%BB%D1%8C%D0%BD%D1%8B%D0%B9-%D1%80%D0%B5%D1%81%D1%83%D1%80%D1%81%D0%BD%D1%8B%D0%B9-%D0%BC%D0%B0%D1%80%D0%BA%D0%B5%D1%80-URN-%D0%9F%D0%BE%D0%B4%D1%80%D0%BE%D0%B1%D0%BD%D0%BE%D0%B5-%D0%BE%D0%BF%D0%B8%D1%81%D0%B0%D0%BD%D0%B8%D0%B5-%D1%8D%D1%82%D0%BE%D0%B3%D0%BE-%D0%BF%D0%BE%D0%BD%D1%8F%D1%82%D0%B8%D1%8F-%D0%B8-%D0%B5%D0%B3%D0%BE-%D1%84%D0%BE%D1%80%D0%BC%D0%B0-%D0%BF%D1%80%D0%B5%D0%B4%D1%81%D1%82%D0%B0%D0%B2%D0%BB%D0%B5%D0%BD%D0%B8%D1%8F/thread-781204</remarks>
public abstract class Urn : IEquatable<Urn>
{
    public const char SegmentSeparator = ':';

    protected Urn(string urn, string expectedObjectType)
    {
        string[] parts = urn.Split(SegmentSeparator);
        // At least three segments are required and the first must be exactly "urn", so "urn:vms"
        // and "URN:a:vms:1" are both rejected.
        if (parts.Length < 3 || parts[0] != "urn")
            throw new ArgumentException("The value is not a valid object URN.", nameof(urn));

        // The type is the second-to-last segment: "urn:sites:S1:vms:V1" yields "vms", with "V1" as
        // the last segment.
        string objectType = parts.Reverse().Skip(1).First();
        if (objectType != expectedObjectType)
            throw new ArgumentException($"The value represents an object of a different type. Expected: {expectedObjectType}, actual: {objectType}.");

        AsString = urn;
        // Segments keeps the "urn" prefix, and UrnExtensions.ToObjectUri skips it.
        Segments = parts;
    }

    public string AsString { get; }

    public IReadOnlyCollection<string> Segments { get; }

    /// <inheritdoc />
    public override string ToString()
    {
        return AsString;
    }

    /// <inheritdoc />
    public bool Equals(Urn? other)
    {
        // Comparison is ordinal on the full string, so URNs that differ only in case are unequal,
        // and a null other gives false.
        return AsString == other?.AsString;
    }

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        return Equals(obj as Urn);
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Hashing the same string that Equals compares keeps equal URNs with equal hash codes.
        return AsString.GetHashCode();
    }

    public static bool operator ==(Urn? left, Urn? right)
    {
        // object.Equals returns true for two nulls and false when only one side is null; otherwise
        // it calls the virtual Equals on left.
        return Equals(left, right);
    }

    public static bool operator !=(Urn? left, Urn? right)
    {
        return !Equals(left, right);
    }
}
