/*
 * Says whether a missing or empty value is recorded as an argument error (Yes) or simply gives
 * null (No).
 */
namespace Utilities.CommandLine.Model;

public enum Required
{
    Yes,
    No
}
