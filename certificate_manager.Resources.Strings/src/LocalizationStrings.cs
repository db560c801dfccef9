/*
 * Wraps one resource provider in a static class so the rest of the program can fetch localized
 * messages through typed method calls instead of raw keys. Initialize builds the provider for a
 * culture, and each GetString_ method then passes a fixed key to it. The methods that take
 * arguments then fill ##name## placeholders in the returned text using string.Replace. The
 * provider is shared static state, so Initialize must run before any getter is called.
 */
using System;
using System.Text;

namespace certificate_manager.Resources.Strings
{
    public static class LocalizationStrings
    {
        /// <summary>
        /// Stays null until Initialize runs, so a getter called before that dereferences null and
        /// throws NullReferenceException. Calling Initialize again replaces the provider, and later
        /// lookups then use the new culture.
        /// </summary>
        private static Localizations.Core.ResourceProvider _resourceProvider;

        public static void Initialize(string culture)
        {
            // The base name is built from this class's namespace, giving
            // certificate_manager.Resources.Strings.Strings.Resources, and the provider is handed
            // this class's assembly. Moving the class to another namespace changes that name.
            _resourceProvider = new Localizations.Core.ResourceProvider(culture,
                                                                        typeof(LocalizationStrings).Assembly,
                                                                        typeof(LocalizationStrings).Namespace + ".Strings.Resources");
        }

        /// <summary>
        /// Getters without parameters, like this one, return the resource text for their key
        /// exactly as the provider gives it, with no placeholder substitution.
        /// </summary>
        public static string GetString_AppUnexpectedExceptionText()
        {
            return _resourceProvider.GetString("AppUnexpectedExceptionText");
        }

        public static string GetString_EnterCertificatePassword()
        {
            return _resourceProvider.GetString("EnterCertificatePassword");
        }

        public static string GetString_EnterAccountName()
        {
            return _resourceProvider.GetString("EnterAccountName");
        }
        public static string GetString_EnterAccountPassword()
        {
            return _resourceProvider.GetString("EnterAccountPassword");
        }
        public static string GetString_ReplaceCommandDescription()
        {
            return _resourceProvider.GetString("ReplaceCommandDescription");
        }
        public static string GetString_ReplaceCommandCertificatePathDesc()
        {
            return _resourceProvider.GetString("ReplaceCommandCertificatePathDesc");
        }
        public static string GetString_ReplaceCommandTrustServiceCertDesc()
        {
            return _resourceProvider.GetString("ReplaceCommandTrustServiceCertDesc");
        }
        public static string GetString_ReplaceCommandUseDomainAuthDesc()
        {
            return _resourceProvider.GetString("ReplaceCommandUseDomainAuthDesc");
        }
        public static string GetString_CreateSelfSignedCertsCommandOutputFolderDesc()
        {
            return _resourceProvider.GetString("CreateSelfSignedCertsCommandOutputFolderDesc");
        }
        public static string GetString_CreateSelfSignedCertsDescription()
        {
            return _resourceProvider.GetString("CreateSelfSignedCertsDescription");
        }
        public static string GetString_CreateSelfSignedCertsCommandKeySizeDesc(string defaultKeySize, string availableKeySizes)
        {
            // Replace substitutes every occurrence of a placeholder. If the resource text lacks
            // the placeholder, the text is unchanged. A null argument removes the placeholder from
            // the text.
            return _resourceProvider.GetString("CreateSelfSignedCertsCommandKeySizeDesc").Replace("##defaultKeySize##", defaultKeySize).Replace("##availableKeySizes##", availableKeySizes);
        }
        public static string GetString_CurrentOsNotSupported(string osVersion)
        {
            return _resourceProvider.GetString("CurrentOsNotSupported").Replace("##osVersion##", osVersion);
        }
        public static string GetString_IncorrectKeyUsages(string keyUsages)
        {
            return _resourceProvider.GetString("IncorrectKeyUsages").Replace("##keyUsages##", keyUsages);
        }
        public static string GetString_IncorrectEnhancedKeyUsages(string enchancedKeyUsages)
        {
            // The token must match the resource text character for character, spelling included.
            // Otherwise Replace finds nothing and the raw ##...## token shows up in the message.
            return _resourceProvider.GetString("IncorrectEnhancedKeyUsages").Replace("##enchancedKeyUsages##", enchancedKeyUsages);
        }
        public static string GetString_DoesNotHavePrivateKey()
        {
            return _resourceProvider.GetString("DoesNotHavePrivateKey");
        }
        public static string GetString_CertificateExpired()
        {
            return _resourceProvider.GetString("CertificateExpired");
        }

        public static string GetString_CertificateInitializeError(string certificatePath)
        {
            return _resourceProvider.GetString("CertificateInitializeError").Replace("##certificatePath##", certificatePath);
        }

        public static string GetString_InvalidAddressesConfiguration()
        {
            return _resourceProvider.GetString("InvalidAddressesConfiguration");
        }
        public static string GetString_UnsupportedKeyAlgorithm(string algorithmId)
        {
            return _resourceProvider.GetString("UnsupportedKeyAlgorithm").Replace("##algorithmId##", algorithmId);
        }
        public static string GetString_UnsupportedSignatureAlgorithm(string algorithmId)
        {
            return _resourceProvider.GetString("UnsupportedSignatureAlgorithm").Replace("##algorithmId##", algorithmId);
        }
        public static string GetString_KeySizeValidationFailed(string publicKeySize, string privateKeySize, string avaliableKeySizes)
        {
            // Replacements run in order, so a value that itself contains a later token would be
            // substituted again. For example, with text "Key ##publicKeySize##/##privateKeySize##,
            // allowed ##avaliableKeySizes##" and arguments "1024", "512", "2048, 4096", the result
            // is "Key 1024/512, allowed 2048, 4096".
            return _resourceProvider.GetString("KeySizeValidationFailed").Replace("##publicKeySize##", publicKeySize)
                                                                      .Replace("##privateKeySize##", privateKeySize)
                                                                      .Replace("##avaliableKeySizes##", avaliableKeySizes);
        }
        public static string GetString_UnsupportedKeySize()
        {
            return _resourceProvider.GetString("UnsupportedKeySize");
        }
        public static string GetString_CertificateFileNotFound()
        {
            return _resourceProvider.GetString("CertificateFileNotFound");
        }
        public static string GetString_IncorrectKeySize()
        {
            return _resourceProvider.GetString("IncorrectKeySize");
        }
        public static string GetString_UriMustBeHttps()
        {
            return _resourceProvider.GetString("UriMustBeHttps");
        }
        public static string GetString_CannotStopService()
        {
            return _resourceProvider.GetString("CannotStopService");
        }

        public static string GetString_CannotStartService()
        {
            return _resourceProvider.GetString("CannotStartService");
        }

        public static string GetString_CannotRestartService()
        {
            return _resourceProvider.GetString("CannotRestartService");
        }

        public static string GetString_ServiceNotInstalled()
        {
            return _resourceProvider.GetString("ServiceNotInstalled");
        }

        public static string GetString_UtilityArguments()
        {
            return _resourceProvider.GetString("UtilityArguments");
        }

        public static string GetString_UtilityArgumentsErrors()
        {
            return _resourceProvider.GetString("UtilityArgumentsErrors");
        }

        public static string GetString_NotDefined()
        {
            return _resourceProvider.GetString("NotDefined");
        }
        
        public static string GetString_OutputFolderNotExist()
        {
            // Like the other getters, it returns whatever the provider yields for the key, because
            // this class does no check of its own for a missing key.
            return _resourceProvider.GetString("OutputFolderNotExist");
        }
    }
}
