/*
 * Turns a string of single-letter keys into eight cached security flags, where a letter's presence
 * switches its flag on. The constructor checks and stores the configuration provider, then calls
 * Init once. Init sets the flag string to the built-in defaults and derives every boolean field
 * from it. The properties only return those cached fields.
 */
using System;
using System.Linq;
using Common.ErrorHandling;
using Configuration;

namespace SecurityParams
{
    public class SecurityParametersProvider : ISecurityParametersProvider
    {
        private readonly IConfigDataProvider _configDataProvider;

        /// <summary>
        /// Each key is looked up by substring search in the flag string, so keys must stay distinct
        /// single letters, or one flag could match another's key.
        /// </summary>
        private const string AddDenyAclForUsersGroupToViisDatabaseKey  = "d";
        private const string AddDenyAclForUserGroupToViisLogsKey       = "l";
        private const string RandomizeDefaultUserPasswordsKey          = "r";
        private const string IsExplicitDebugModeKey                    = "e";
        private const string IsPasswordValidationEnabledKey            = "p";
        private const string IsMetricsEnabledKey                       = "m";
        private const string IsSensitiveDataFilteringDisabledKey       = "f";
        private const string CheckSecuredFoldersIndependenceKey        = "i";

        /// <summary>
        /// With these defaults, d, r, p, l and i are present, so those flags are true. The letters
        /// e, m and f are absent, so debug mode, metrics and filtering-disabled are false.
        /// </summary>
        private const string BehaviourDefaultsKeys                     = "drpli";   // defaults to enforced behaviours

        /// <summary>
        /// Null until Init runs; a non-null value marks the flags as already derived.
        /// </summary>
        private string _securityFlagsString;

        private bool _addDenyAclForUsersGroupToViisDatabase;
        private bool _addDenyAclForUserGroupToViisLogs;
        private bool _randomizeDefaultUserPasswords;
        private bool _isExplicitDebugMode;
        private bool _isPasswordValidationEnabled;
        private bool _isMetricsEnabled;
        private bool _isSensitiveDataFilteringDisabled;
        private bool _checkSecuredFoldersIndependence;

        public bool AddDenyAclForUsersGroupToViisDatabase
        {
            get { return _addDenyAclForUsersGroupToViisDatabase; }
        }

        public bool AddDenyAclForUserGroupToViisLogs
        {
            get { return _addDenyAclForUserGroupToViisLogs; }
        }

        public bool RandomizeDefaultUserPasswords
        {
            get { return _randomizeDefaultUserPasswords; }
        }

        public bool IsExplicitDebugMode
        {
            get { return _isExplicitDebugMode; }
        }

        public bool IsPasswordValidationEnabled
        {
            get { return _isPasswordValidationEnabled; }
        }

        public bool IsMetricsEnabled
        {
            get { return _isMetricsEnabled; }
        }

        /// <summary>
        /// Unlike the other flags, true here turns sensitive-data filtering off, and it is false by
        /// default because "f" is not in the defaults.
        /// </summary>
        public bool IsSensitiveDataFilteringDisabled => _isSensitiveDataFilteringDisabled;

        public bool CheckSecuredFoldersIndependence => _checkSecuredFoldersIndependence;

        public SecurityParametersProvider(IConfigDataProvider configDataProvider)
        {
            Invariant.IsNotNull(configDataProvider, "configDataProvider");

            _configDataProvider = configDataProvider;

            // Init runs before the constructor returns, so every property holds its final value
            // before any caller reads it.
            Init();
        }

        private void Init()
        {
            // This check stops a second call from recomputing the flags, so the first derived
            // values stay in place.
            if (_securityFlagsString != null)
            {
                // already initialized
                return;
            }
      
            _securityFlagsString = BehaviourDefaultsKeys;
            
            // For example, "drpli".Contains("d") is true, so the database deny ACL flag is on,
            // while "drpli".Contains("e") is false, so explicit debug mode stays off.
            _addDenyAclForUsersGroupToViisDatabase = _securityFlagsString.Contains(AddDenyAclForUsersGroupToViisDatabaseKey);
            _addDenyAclForUserGroupToViisLogs = _securityFlagsString.Contains(AddDenyAclForUserGroupToViisLogsKey);
            _randomizeDefaultUserPasswords = _securityFlagsString.Contains(RandomizeDefaultUserPasswordsKey);
            _isExplicitDebugMode = _securityFlagsString.Contains(IsExplicitDebugModeKey);
            _isPasswordValidationEnabled = _securityFlagsString.Contains(IsPasswordValidationEnabledKey);
            _isMetricsEnabled = _securityFlagsString.Contains(IsMetricsEnabledKey);
            _isSensitiveDataFilteringDisabled = _securityFlagsString.Contains(IsSensitiveDataFilteringDisabledKey);
            _checkSecuredFoldersIndependence = _securityFlagsString.Contains(CheckSecuredFoldersIndependenceKey);
        }
    }
}
