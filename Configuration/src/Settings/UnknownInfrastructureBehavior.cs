namespace Configuration.Settings
{
    /// <summary>
    /// Determines KSVA behavior on unknown infrastructure requests.
    /// </summary>
    public enum UnknownInfrastructureBehavior
    {
        /// <summary>
        /// KSVA will return NotFound error on unknown infrastructure requests.
        /// </summary>
        ReturnNotFound,

        /// <summary>
        /// KSVA will return empty list on unknown infrastructure requests.
        /// </summary>
        ReturnEmptyList
    }
}
