using Common;
using Daldario.VIIS.Modularity;

namespace TreeStorage.Interfaces.CertificateProvider
{
    /// <summary>
    /// Reads the certificates kept in the tree storage by the start-settings import: sub-storage
    /// "DerCertificates", one node per certificate id with the values "Body" and "PrivateKey" (the
    /// key encrypted).
    /// </summary>
    public class DerCertificateProvider : IDerCertificateProvider
    {
        private readonly ITreeStorage _storage;

        private readonly IEncryptionService _encryptionService;

        public DerCertificateProvider(ITreeStorage storage, IEncryptionService encryptionService)
        {
            _storage = storage;
            _encryptionService = encryptionService;
        }

        public string GetCertificateBodyInBase64(CertificateType certificateType) => GetValues(certificateType)["Body"];

        public string GetCertificatePrivateKeyInBase64(CertificateType certificateType) =>
            _encryptionService.Decrypt(GetValues(certificateType)["PrivateKey"]);

        private IKeyValueStorage GetValues(CertificateType certificateType) =>
            _storage.GetSubStorage("DerCertificates").Root.GetSubnode(certificateType switch
            {
                CertificateType.LocalAccess => CertificateConstants.ViisCertificateId,
                _ => throw new System.ArgumentOutOfRangeException(nameof(certificateType), certificateType, null)
            }).Values;
    }
}
