/*
 * Turns two chunked vSphere property-collector calls into single blocking calls that return the
 * whole result. GetUpdatesChunked repeats WaitForUpdatesEx while a set is marked truncated, and
 * RetrievePropertiesChunked follows RetrievePropertiesEx continuation tokens until none remains.
 * Both block on the async client through GetAwaiter().GetResult(), so the client's exceptions are
 * rethrown unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector;

namespace Daldario.Virtualization.VmWare.Extensions;

public static class IVimConnectorExtensions
{
    /// <summary>
    /// Collects the objectSet of every filter update across all chunks, in arrival order. On
    /// return, the ref version holds the last set's version, ready for the next call.
    /// </summary>
    public static ObjectUpdate[] GetUpdatesChunked(this IVimConnector client,
        ManagedObjectReference forObject, ref string version, IComponentLogger logger)
    {
        logger.Debug("Started getting chunked updates");

        var objectUpdates = new List<ObjectUpdate>();

        UpdateSet updates;

        do
        {
            logger.Debug("Checking for updates with version=" + version + "...");
            // A zero maxWaitSeconds makes the server answer at once instead of waiting for
            // changes.
            updates = client.WaitForUpdatesExAsync(forObject, version, new WaitOptions
            {
                maxWaitSeconds = 0,
                maxWaitSecondsSpecified = true
            }).GetAwaiter().GetResult();

            // A null set makes the method return null rather than an array, so callers must check
            // for it.
            if (updates is null)
                return null;
            logger.Trace($"Got an update set with version='{updates.version}' and truncated='{updates.truncated}'");
            version = updates.version;

            foreach (var propertyFilterUpdate in updates.filterSet)
            {
                logger.Trace($"Adding {propertyFilterUpdate.objectSet.Length} updates with " +
                              $"filter='{propertyFilterUpdate.filter}'");
                objectUpdates.AddRange(propertyFilterUpdate.objectSet);
            }
        } while (updates.truncated);

        logger.Debug("Finished getting chunked updates");

        return objectUpdates.ToArray();
    }
    
    public static ObjectContent[] RetrievePropertiesChunked(this IVimConnector vimClient,
        PropertyFilterSpec filterSpec, IComponentLogger logger,
        RetrieveOptions retrieveOptions = null)
    {
        return RetrievePropertiesChunked(vimClient, new[] { filterSpec }, logger, retrieveOptions);
    }

    private static ObjectContent[] RetrievePropertiesChunked(this IVimConnector vimClient,
        PropertyFilterSpec[] filterSpecs, IComponentLogger logger,
        RetrieveOptions retrieveOptions = null)
    {
        logger.Debug("Retrieving properties...");
        var retrieveResult = vimClient.RetrievePropertiesExAsync(filterSpecs, retrieveOptions ?? new RetrieveOptions())
            .GetAwaiter()
            .GetResult();
        // No matching objects yields an empty array, never null.
        if (retrieveResult is null)
        {
            logger.Debug("retrieveResult is null, no matching objects were found");
            return Array.Empty<ObjectContent>();
        }

        var result = retrieveResult.objects.ToList();
    
        // A non-null token means more pages remain, and each page is appended in order until the
        // server returns no token.
        while (retrieveResult.token != null)
        {
            logger.Debug($"Continuing retrieving properties with token='{retrieveResult.token}'...");
            retrieveResult = vimClient.ContinueRetrievePropertiesExAsync(retrieveResult.token).GetAwaiter().GetResult();

            result.AddRange(retrieveResult.objects);
        }

        logger.Debug("Finished retrieving properties");
        return result.ToArray();
    }
}
