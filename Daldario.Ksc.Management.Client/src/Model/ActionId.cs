/*
 * Immutable wrapper around an action id string; FromString creates it and AsString returns the
 * same string unchanged.
 */
namespace Daldario.Ksc.Management.Client.Model;

public class ActionId
{
    private readonly string _value;

    private ActionId(string actionId)
    {
        _value = actionId;
    }

    public string AsString()
    {
        return _value;
    }

    public static ActionId FromString(string actionId)
    {
        return new ActionId(actionId);
    }
}
