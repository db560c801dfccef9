/*
 * Raised when an inventory object ID cannot be resolved; the ID is quoted in the message and kept
 * under "objectId" in Data.
 */
using System;

namespace Daldario.Virtualization3.Interfaces.Exceptions;

public sealed class InventoryObjectNotFoundException : Exception
{
    public string ObjectId => Data["objectId"]?.ToString();

    public InventoryObjectNotFoundException(string objectId)
        : base($"The inventory object with ID: '{objectId}' was not found.")
    {
        Data["objectId"] = objectId;
    }
}
