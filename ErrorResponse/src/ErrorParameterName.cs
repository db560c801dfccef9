namespace ErrorResponse
{
    /// <summary>
    /// Keys of the values an error carries in Exception.Data; an error text names them as
    /// "{key}" placeholders.
    /// </summary>
    public static class ErrorParameterName
    {
        public const string ProjectId = "projectId";
        public const string FlavorId = "flavorId";
        public const string VolumeTypeId = "volumeTypeId";
        public const string AvailabilityZoneName = "availabilityZoneName";
        public const string ServerGroupId = "serverGroupId";
        public const string NetworkId = "networkId";
        public const string HostId = "hostId";
        public const string VmId = "vmId";
    }
}
