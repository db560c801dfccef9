namespace Daldario.Viis.Tasks.Interfaces
{
    /// <summary>
    /// Task access mode.
    /// </summary>
    public enum TaskAccessMode
    {
        /// <summary>
        /// The task has no access restrictions.
        /// </summary>
        NoRestrictions,
        /// <summary>
        /// The task allows access only for specified users to control by access policy.
        /// </summary>
        AllowSpecifiedToControl
    }
}
