namespace TreeStorage.Interfaces.CertificateProvider
{
    public interface IDerCertificateProvider
    {
        /// <summary>
        /// The DER certificate in base64.
        /// </summary>
        string GetCertificateBodyInBase64(CertificateType certificateType);

        /// <summary>
        /// The PKCS#8 private key in base64.
        /// </summary>
        string GetCertificatePrivateKeyInBase64(CertificateType certificateType);
    }
}
