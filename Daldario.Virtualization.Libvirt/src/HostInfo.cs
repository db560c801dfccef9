/*
 * Collects facts about a remote Linux host by running shell commands over an SSH client and packs
 * them into a value type. QueryOverSsh is the only way to fill it: it calls the private helpers in
 * turn on the same client, and each one logs its step and then either throws or falls back when a
 * command fails. CPU counts come from parsing /proc/cpuinfo into a map of socket ids to distinct
 * core ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Ssh;

namespace Daldario.Virtualization.Libvirt
{
    /// <summary>
    /// Everything we can possibly wish to know about the managementServer running Libvirt, as well as methods
    /// which populate an instance of this class by querying a server.
    /// </summary>
    public struct HostInfo
    {
        public string Hostname { get; private set; }

        public string OsName { get; private set; }

        public Version VirshVersion { get; private set; }

        public uint NumberOfProcessors { get; private set; }

        public uint NumberOfCores { get; private set; }


        public static HostInfo QueryOverSsh(SshClientEx sshClient, IComponentLogger logger)
        {
            // Socket and core counts come back through out parameters, so this call runs before
            // the initializer; the other queries then run in initializer order, and the first one
            // that throws stops the rest.
            GetCpuInformation(sshClient, out var sockets, out var cores, logger);
            return new HostInfo
            {
                NumberOfProcessors = sockets,
                NumberOfCores = cores,
                Hostname = GetHostName(sshClient, logger),
                OsName = GetOsName(sshClient, logger),
                VirshVersion = GetVirshVersion(sshClient, logger)
            };
        }

        public override string ToString()
        {
            return $"sockets={NumberOfProcessors}, " +
                $"cores={NumberOfCores}, " +
                $"hostname='{Hostname}', " +
                $"OS name='{OsName}', " +
                $"virsh version='{VirshVersion}'";
        }

        private static string GetHostName(SshClientEx sshClient, IComponentLogger logger)
        {
            logger.Info("Getting host name...");
            // The raw output ends with a newline, which the Trim below removes; a result that is
            // only whitespace counts as no result.
            var hostname = sshClient.RunCommand("uname -n").GetResultOrThrow(); 
            if (string.IsNullOrWhiteSpace(hostname))
                throw new Exception("The 'uname -n' command yielded no result");
            return hostname.Trim();
        }

        private static Version GetVirshVersion(SshClientEx sshClient, IComponentLogger logger)
        {
            logger.Info("Getting virsh version...");
            var r = sshClient.RunCommand("virsh --version");
            // A missing virsh is detected from the error stream before the result is read, so that
            // case throws with its own message.
            if (r.ErrorStreamOutput.Contains(": command not found"))
                throw new Exception("virsh was not found");
            
            return new Version(r.GetResultOrThrow());
        }

        private static string GetOsName(SshClientEx sshClient, IComponentLogger logger)
        {
            logger.Info("Getting OS name...");
            
            // Four probes run in order, and the first one whose error stream is empty wins;
            // 'Unknown' is returned only when every probe wrote to stderr.
            var r0 = sshClient.RunCommand("lsb_release -d -s");
            if (string.IsNullOrEmpty(r0.ErrorStreamOutput))
                return r0.StandardStreamOutput.Trim();
            
            var r1 = sshClient.RunCommand("cat /etc/redhat-release");
            if (string.IsNullOrEmpty(r1.ErrorStreamOutput))
                return r1.StandardStreamOutput.Trim();

            var r2 = sshClient.RunCommand("awk -F= '$1==\"PRETTY_NAME\" { print $2 ;}' /etc/os-release");
            if (string.IsNullOrEmpty(r2.ErrorStreamOutput))
                return r2.StandardStreamOutput.Trim(new[] {'"', '\n'});

            var r3 = sshClient.RunCommand("uname -srvmo");
            if (string.IsNullOrEmpty(r3.ErrorStreamOutput))
                return r3.StandardStreamOutput.Trim();
            
            return "Unknown";
        }
        
        private static void GetCpuInformation(SshClientEx sshClient, out uint numberOfProcessors, 
            out uint numberOfCores, IComponentLogger logger)
        {
            logger.Info("Getting CPU information...");
            var cpuinfo = sshClient
                .RunCommand("cat /proc/cpuinfo")
                .GetResultOrThrow()
                .Split(new[] {"\n\n"}, StringSplitOptions.RemoveEmptyEntries);
            // Keys are physical ids, and the sets drop hyperthread siblings that report the same
            // core id. Example: entries (0,0),(0,1),(0,0),(0,1),(1,0) give {0:{0,1},1:{0}}, which
            // means 2 processors and 3 cores.
            var socketsToCores = new Dictionary<int, ISet<int>>();
            foreach (var entry in cpuinfo)
            {
                // Entries that lack either id, or have one that can't be parsed, are skipped; if
                // none parse, both counts end up 0.
                if (ParseCpuinfoEntry(entry, out var socketId, out var coreId, logger))
                {
                    logger.Trace($"Found a core with socketId={socketId}, coreId={coreId}");
                    if (!socketsToCores.ContainsKey(socketId))
                        socketsToCores.Add(socketId, new SortedSet<int>());
                    socketsToCores[socketId].Add(coreId);
                }
            }

            foreach (var s in socketsToCores)
            {
                var socketId = s.Key;
                var cores = s.Value.ToArray();
                logger.Debug($"Found a socket with id={socketId} which has {cores.Length} cores " +
                             $"with following ids='{string.Join(";", cores)}'");
            }

            numberOfProcessors = (uint) socketsToCores.Count;
            // Cores are summed per socket because core ids start again on each socket, so sockets
            // 0 and 1 can both have core id 0.
            numberOfCores = (uint) socketsToCores.Values.Sum(x => x.Count);
        }

        /// <summary>
        /// Both ids start at -1 so the final check can tell a missing key from a parsed 0; a value
        /// that isn't an integer logs an error and returns false at once. Only lines that split on
        /// ':' into exactly two parts are considered.
        /// </summary>
        private static bool ParseCpuinfoEntry(string entry, out int socketId, out int coreId, IComponentLogger logger)
        {
            socketId = -1;
            coreId = -1;
            foreach (var line in entry.Split(new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries))
            {
                var tokens = line.Split(':').Select(x => x.Trim()).ToArray();
                if (tokens.Length == 2)
                {
                    var key = tokens[0];
                    var value = tokens[1];
                    switch (key)
                    {
                        case "physical id":
                            if (!int.TryParse(value, System.Globalization.NumberStyles.Integer,
                                    System.Globalization.CultureInfo.InvariantCulture, out socketId))
                            {
                                logger.Error($"Unable to parse '{value}'");
                                return false;
                            }
                            break;
                        case "core id":
                            if (!int.TryParse(value, System.Globalization.NumberStyles.Integer,
                                    System.Globalization.CultureInfo.InvariantCulture, out coreId))
                            {
                                logger.Error($"Unable to parse '{value}'");
                                return false;
                            }
                            break;
                    }
                }
            }

            if (socketId < 0 || coreId < 0)
            {
                logger.Error("Physical id or core id haven't been specified");
                return false;
            }
            return true;
        }
    }
}
