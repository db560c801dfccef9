/*
 * Validates at startup that secured folders (the certificate-manager, service and SvmManagement
 * log directories) are kept apart from the non-secured database folders. ValidateConfiguration is
 * the entry point. Each configured file path is first reduced to its directory. Exact duplicates
 * are rejected first, then one folder nested in another. The check runs only when the security
 * parameters enable it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;
using Configuration.CertificateManager;
using SecurityParams;
using ViisLaService.Exceptions;

namespace ViisLaService.Utilities;

public static class StartupController
{
    public static void ValidateConfiguration(ISecurityParametersProvider securityParametersProvider, Configuration.IConfigDataProvider viisConfigDataProvider, ICertificateManagerConfigDataProvider certificateManagerConfigProvider)
    {
        try
        {
            ValidateConfiguredPaths(securityParametersProvider, viisConfigDataProvider, certificateManagerConfigProvider);
        }
        catch (Exception ex)
        {
            // Any exception from the checks, including the duplication and nesting ones, surfaces
            // as InvalidConfigurationException with the original as its inner exception.
            throw new InvalidConfigurationException("Configuration validation failed", ex);
        }
    }

    private static void ValidateConfiguredPaths(ISecurityParametersProvider securityParametersProvider, Configuration.IConfigDataProvider viisConfigDataProvider, ICertificateManagerConfigDataProvider certificateManagerConfigProvider)
    {
        ValidateSecureFolderPathsIndependence(securityParametersProvider, viisConfigDataProvider, certificateManagerConfigProvider);
    }

    private static void ValidateSecureFolderPathsIndependence(ISecurityParametersProvider securityParametersProvider, Configuration.IConfigDataProvider viisConfigDataProvider, ICertificateManagerConfigDataProvider certificateManagerConfigProvider)
    {
        // When the flag is off, no path setting is read at all, so missing paths cannot fail
        // validation.
        if (!securityParametersProvider.CheckSecuredFoldersIndependence)
        {
            return;
        }

        var certificatesManagerLogDir      = GetDirectoryFromFileName(certificateManagerConfigProvider.Logging.LogPath);
        var mainDatabaseDir                = GetDirectoryFromFileName(viisConfigDataProvider.Db.MainDatabasePath);
        var protectionPeriodsDatabaseDir   = GetDirectoryFromFileName(viisConfigDataProvider.Db.ProtectionPeriodsDatabasePath);
        var serviceLogFileDir              = GetDirectoryFromFileName(viisConfigDataProvider.Logging.ServiceLogPath);
        var svmManagementLogFileDir = GetDirectoryFromFileName(viisConfigDataProvider.Logging.SvmManagementLogPath);

        string[] securedFolders =
        {
            certificatesManagerLogDir,
            serviceLogFileDir,
            svmManagementLogFileDir
        };
        string[] nonSecuredFolders = { mainDatabaseDir, protectionPeriodsDatabaseDir };

        // Checking all matching: all secured and all non-secured folders must not contain the same paths
        var matching = nonSecuredFolders.Intersect(securedFolders).Any();
        if (matching)
        {
            throw new SecuredPathDuplicationFoundException();
        }

        // Checking nested matching secured in non-secured and non-secured in secured
        var nestedMatching = IsSubFoldersIntersectionExists(securedFolders, nonSecuredFolders)
            || IsSubFoldersIntersectionExists(nonSecuredFolders, securedFolders);

        if (nestedMatching)
        {
            throw new SecuredPathSubfoldersIntersectionFoundException();
        }
    }

    // 'supposedChildFolders' all or some of them may be inside of 'possibleParentFolders'
    private static bool IsSubFoldersIntersectionExists(IEnumerable<string> supposedChildFolders, IEnumerable<string> possibleParentFolders)
    {
        // Returns true at the first child-parent pair that DirectoryHelpers.IsSubdirectoryOf
        // accepts; with three secured and two non-secured folders, that is at most six calls per
        // direction.
        return supposedChildFolders.Any(childPath => possibleParentFolders.Any(parentPath => DirectoryHelpers.IsSubdirectoryOf(childPath, parentPath)));
    }

    private static string GetDirectoryFromFileName(string filename)
    {
        // We suppose here that the service working directory == executable directory which may be not the real one
        var directory = Path.GetDirectoryName(filename);

        // A bare file name such as service.log has an empty directory and maps to the application
        // base directory. For example, a bare log name and a bare database name both resolve there
        // and trigger the duplication exception.
        if (string.IsNullOrWhiteSpace(directory))
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        return directory;
    }
}
