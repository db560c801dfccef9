/*
 * Shared names, paths, an encoding and a title format for SVM deployment on KVM, including a regex
 * that reads the version back out of a title built by BuildSvmTitleUsingVersion.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Deployment
{
    using System;
    using System.Text;
    using System.Text.RegularExpressions;

    public static class KvmDeploymentConstants
    {
        /// <summary>
        /// mktemp replaces the trailing X characters with random ones when RemoteFileSystemManager
        /// creates the session root directory.
        /// </summary>
        public const string DeploymentSessionRootDirectoryNameTemplate = "svm_deployment.XXXXXXXXXX";
        public const string DeploymentSessionDirectoryName = "deployment";
        public const string RemoteMountSessionDirectoryName = "mount_session";
        public const string KvmGuestActionsScriptName = "kvm_guest_actions.sh";
        public const string KvmFirstBootCommandsFileName = "kvm_first_boot_args";
        public const string SvmVersionGroupName = "version";
        public const long SvmBootPartitionOffsetInBytes = 513000448;

        private const string SvmTitlePrefix = "Light Agent SVM";

        /// <summary>
        /// Version 1.2.3 gives "Light Agent SVM - 1.2.3"; a null version gives the prefix followed
        /// by " - " and nothing after it.
        /// </summary>
        public static string BuildSvmTitleUsingVersion(Version version)
        {
            return $"{SvmTitlePrefix} - {version?.ToString()}";
        }

        public static readonly UnixPath SvmImageRemoteMountPathBase = UnixPath.Combine(UnixEnvironment.TempDirectoryPath, "mnt/svm");
        public static readonly Encoding DocumentContentEncoding = Encoding.UTF8;

        /// <summary>
        /// Declared before SvmTitlePattern on purpose: static readonly fields initialize in textual
        /// order, and moving this below would make the title pattern read it as null.
        /// </summary>
        public static readonly string SvmVersionPattern = $@"(?<{SvmVersionGroupName}>[\d\.]+)";
        public static readonly string SvmTitlePattern = $"{SvmTitlePrefix} - {SvmVersionPattern}";
        /// <summary>
        /// The regex is not anchored, so it also matches inside a longer title; a title built from
        /// a null version does not match, because the version group needs at least one character.
        /// </summary>
        public static readonly Regex SvmTitleRegex = new Regex(SvmTitlePattern, RegexOptions.CultureInvariant);
    }
}
