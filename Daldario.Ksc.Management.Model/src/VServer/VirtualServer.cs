using System;

namespace Daldario.Ksc.Management.Model.VServer;

/// <summary>
/// Application class for representation of virtual server in KSC.
/// </summary>
public class VirtualServer
{
    /// <summary>
    /// Uses ParentGroupId 0 when no parent group is given.
    /// </summary>
    public VirtualServer(int index, string id, string name) : this(index, id, name, 0)
    {
    }

    public VirtualServer(int index, string id, string name, int parentGroupId)
    {
        Index = index;
        Id = id;
        Name = name;
        ParentGroupId = parentGroupId;
    }

    /// <summary>
    /// Virtual Server index in KSC hierarchy. Primary server has the same index as it's virtual server
    /// since primary server represents in KSC structure as virtual server.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Virtual Server unique id that uses by anti-contaminator process,
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// Human readable representation. Usually equals to the kind of server (for example, "Primary") if one virtual server
    /// is registered in KSC (which means that there's no managers), or equals to kind + position (for example, "Primary 1")
    /// if manager is using in KSC (in this case we'll have for example, "Primary 1", "Primary 2", "Secondary 3".
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Parent group ID for this virtual server.
    /// </summary>
    public int ParentGroupId { get; }

    /// <summary>
    /// Equality compares only Index, Id and Name. ParentGroupId is ignored, so two instances that
    /// differ only in parent group are equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj == null)
            return false;

        if (obj is VirtualServer vs)
        {
            return Index.Equals(vs.Index) && Id.Equals(vs.Id) && Name.Equals(vs.Name);
        }
        return false;
    }

    /// <summary>
    /// Hashes the same three fields that Equals compares, so equal instances always produce equal
    /// hashes.
    /// </summary>
    public override int GetHashCode()
    {
        return Index.GetHashCode() ^ Id.GetHashCode() ^ Name.GetHashCode();
    }

    public override string ToString()
    {
        return $"Index = '{Index}', Id = '{Id}', Name = '{Name}'";
    }
}
