namespace Daldario.Ksc.Management.Client.Model;

/// <summary>
/// Client-side view of a background action's progress, mapped from ActionStateDto.
/// </summary>
public class ActionState
{
    // True if action is finalized
    public bool Finalized { get; set; }   

    // True if action succeded
    public bool Succeded { get; set; }

    // Action state code
    public int StateCode { get; set; }

    // Delay in seconds before next status check
    public int NextCheckDelay { get; set; }
}
