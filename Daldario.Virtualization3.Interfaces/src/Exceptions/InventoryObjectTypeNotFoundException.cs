/*
 * Raised for an unknown inventory object type name; the name is quoted in the message and kept
 * under "objectType" in Data.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class InventoryObjectTypeNotFoundException : Exception
{
    public string ObjectType => Data["objectType"]?.ToString();

    public InventoryObjectTypeNotFoundException(string objectType)
        : base($"The inventory object type: '{objectType}' was not found.")
    {
        Data["objectType"] = objectType;
    }
}
