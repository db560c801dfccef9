namespace TreeStorage.Interfaces.CertificateProvider
{
    public enum CertificateType
    {
        /// <summary>
        /// The certificate the service presents to its own HTTPS clients.
        /// </summary>
        LocalAccess
    }
}
