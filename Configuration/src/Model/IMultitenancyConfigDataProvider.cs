/*
 * Protection report and period record settings: a switch, lifetimes paired with their age check
 * intervals, and a folder.
 */
using System;

namespace Configuration.Model
{
    public interface IMultitenancyConfigDataProvider
    {
        bool EnableProtectionReports { get; set; }
        TimeSpan ProtectionReportsLifetime { get; set; }
        TimeSpan ProtectionReportsFilesAgeCheckInterval { get; set; }
        TimeSpan ProtectionPeriodsRecordsLifetime { get; set; }
        TimeSpan ProtectionPeriodsRecordsAgeCheckInterval { get; set; }
        string ProtectionPeriodsReportsFolderPath { get; set; }
    }
}
