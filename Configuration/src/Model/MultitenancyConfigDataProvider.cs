/*
 * Holds retention settings for protection reports and protection periods. Lifetimes and check
 * intervals are configured in hours or days, and the reports folder path is required and stored as
 * a full path.
 */
using System;

namespace Configuration.Model
{
    public sealed class MultitenancyConfigDataProvider : IMultitenancyConfigDataProvider
    {
        public bool EnableProtectionReports { get; set; }

        public TimeSpan ProtectionReportsLifetime { get; set; }

        public TimeSpan ProtectionReportsFilesAgeCheckInterval { get; set; }

        public TimeSpan ProtectionPeriodsRecordsLifetime { get; set; }

        public TimeSpan ProtectionPeriodsRecordsAgeCheckInterval { get; set; }

        public string ProtectionPeriodsReportsFolderPath { get; set; }
    }
}
