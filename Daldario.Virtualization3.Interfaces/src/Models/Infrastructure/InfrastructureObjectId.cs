/*
 * Hierarchical ID for an inventory object: an Id string plus an optional parent ID. Objects come
 * only from CreateForRootObject or GetIdForChildObject, since the constructor is private. Equality
 * and hashing walk the whole parent chain, so two IDs match only when their full paths match.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public sealed class InfrastructureObjectId : IEquatable<InfrastructureObjectId>
{
    public InfrastructureObjectId ParentObjectId { get; }

    public string Id { get; }

    private InfrastructureObjectId(string id, InfrastructureObjectId parentObjectId)
    {
        Id = id;
        ParentObjectId = parentObjectId;
    }

    /// <summary>
    /// object.Equals(left, right) handles one or both null sides before it calls the virtual
    /// Equals.
    /// </summary>
    public static bool operator ==(InfrastructureObjectId left, InfrastructureObjectId right)
    {
        return Equals(left, right);
    }

    public static bool operator !=(InfrastructureObjectId left, InfrastructureObjectId right)
    {
        return !Equals(left, right);
    }

    public static InfrastructureObjectId CreateForRootObject(string id)
    {
        return new InfrastructureObjectId(id, null);
    }

    /// <summary>
    /// Example: root "dc" then child "vm1" gives an ID whose ParentObjectId is the "dc" ID.
    /// </summary>
    public InfrastructureObjectId GetIdForChildObject(string id)
    {
        return new InfrastructureObjectId(id, this);
    }

    public bool Equals(InfrastructureObjectId other)
    {
        if (other is null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // Recurses up through the parents. "vm1" under "host1" differs from "vm1" under "host2",
        // and a root never equals a child, because null and non-null parents differ.
        return Id == other.Id && Equals(ParentObjectId, other.ParentObjectId);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is InfrastructureObjectId other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Recursive like Equals: own hash times 397 XOR the parent's hash, with 0 for a root's
        // missing parent. Equal IDs therefore hash the same.
        return (Id.GetHashCode() * 397) ^ (ParentObjectId?.GetHashCode() ?? 0);
    }
}
