/*
 * Wraps a shell command so its output can be cut out of a longer stream. A start marker carrying a
 * fresh GUID is echoed before the command and an end marker after it, with no newlines. The caller
 * keeps the GUID from the out parameter and passes it back so both markers can be found again.
 */
using System;

namespace Common
{
    public static class SshUtils
    {
        public static string AddSuffixAndPrefixToCommandOutput(string command, out string guid)
        {
            guid = Guid.NewGuid().ToString();

            return $"echo -n {GetOutputPrefix(guid)};" +
                $"{command};" +
                $"echo -n {GetOutputSuffix(guid)}";
        }

        public static string RemoveSuffixAndPrefixFromCommandOutput(string standardOutput, string guid)
        {
            var prefix = GetOutputPrefix(guid);
            var suffix = GetOutputSuffix(guid);

            int idxStart = standardOutput.IndexOf(prefix);
            int idxEnd = standardOutput.IndexOf(suffix);
            // If either marker is missing, the whole input is returned unchanged.
            if (idxStart == -1 || idxEnd == -1)
            {
                return standardOutput;
            }

            // The prefix is 20 characters plus a 36-character GUID, so 56 in all; with the prefix
            // at 0, output "hi" and the suffix at 58, this returns Substring(56, 2).
            return standardOutput.Substring(idxStart + prefix.Length, idxEnd - idxStart - prefix.Length);
        }

        static string GetOutputPrefix(string guid)
        {
            return $"command_ouput_start:{guid}";
        }

        static string GetOutputSuffix(string guid)
        {
            return $"command_ouput_end:{guid}";
        }
    }
}
