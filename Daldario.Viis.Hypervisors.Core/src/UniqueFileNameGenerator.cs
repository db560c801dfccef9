/*
 * Finds a file name that the caller's predicate accepts. The proposed name is tried first. Later
 * candidates join its base name, an underscore, a counter counting up from 1 and its extension
 * part, until one passes.
 */
using System;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Core;

public static class UniqueFileNameGenerator
{
    public static string GenerateFrom(string proposedFileName, Func<string, bool> checkFileNameValidity)
    {
        var extension = GetExtension(proposedFileName);
        var fileNameWithoutExtension = TrimExtension(proposedFileName);
        var fileName = proposedFileName;
        var postfix = 0;
        // There is no upper bound: the loop runs until the predicate accepts a candidate.
        while (!checkFileNameValidity(fileName))
        {
            postfix += 1;
            fileName = $"{fileNameWithoutExtension}_{postfix}{extension}";
        }

        return fileName;
    }

    private static string GetExtension(string fileName)
    {
        return fileName.TrimSubstringBeforeLast('.');
    }

    private static string TrimExtension(string fileName)
    {
        return fileName.TrimSubstringAfterLast('.').TrimEnd('.');
    }
}
