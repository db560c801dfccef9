/*
 * A timestamped threat record, classified as either a file threat or a network threat.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model.Threat
{
    public class Threat
    {
        public ThreatType Type { get; set; }

        public DateTime Timestamp { get; set; }
    }

    public enum ThreatType
    {
        File,
        Network
    }
}
