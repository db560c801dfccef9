/*
 * Runs as a task that can be rolled back: it writes a tenant's protection periods for an optional
 * date range into a new semicolon-delimited CSV file, then records that file in the database as a
 * report. InvokeAsyncCore fetches the periods from the protection periods manager, writes one line
 * per period, and then adds a report info record. After each side effect it stores updated
 * rollback info, so PerformRollbackAsyncCore can remove the record and delete the file. Progress
 * is reported as 33 after fetching and 66 after writing.
 */
using Common;
using Daldario.Viis.Tasks.Interfaces;
using System.Xml.Serialization;
using Daldario.Virtualization.MultiTenancy.Dto.TaskResults;
using Daldario.Virtualization.MultiTenancy.Interfaces;
using Configuration;
using Daldario.Virtualization.MultiTenancy.Interfaces.Models;
using System.Text;

namespace ProtectionPeriods.Tasks
{
    public class SaveProtectionReportToFileBlueprint : TaskBlueprintBase<SaveProtectionReportToFileParameters, SaveProtectionReportTaskResult, SaveProtectionReportToFileRollbackInfo>
    {
        /// <summary>
        /// The same character separates the fields and configures CsvUtils, so escaped names are
        /// quoted against the actual separator.
        /// </summary>
        private const char Delimiter = ';';
        private readonly IProtectionPeriodsManager _protectionPeriodsManager;
        private readonly IConfigDataProvider _configDataProvider;
        private readonly ITenantsDataProvider _tenantsDataProvider;


        /// <summary>
        /// Class parameterless constructor
        /// </summary>
        public SaveProtectionReportToFileBlueprint() { }

        /// <summary>
        /// The parameterless constructor leaves these three fields null, so InvokeAsyncCore works
        /// only on an instance built with this constructor.
        /// </summary>
        public SaveProtectionReportToFileBlueprint(
            IProtectionPeriodsManager protectionPeriodsManager,
            IConfigDataProvider configDataProvider,
            ITenantsDataProvider tenantsDataProvider
            )
        {
            _protectionPeriodsManager = protectionPeriodsManager;
            _configDataProvider = configDataProvider;
            _tenantsDataProvider = tenantsDataProvider;
        }

        /// <summary>
        /// Executes task
        /// </summary>
        /// <param name="executionToken">Operation execution token</param>
        /// <returns>Operation result</returns>
        protected override async Task<SaveProtectionReportTaskResult> InvokeAsyncCore(TaskExecutionToken<SaveProtectionReportToFileParameters, SaveProtectionReportToFileRollbackInfo> executionToken)
        {
            var parameters = executionToken.Parameter;
            var rollbackInfo = new SaveProtectionReportToFileRollbackInfo();
            // Empty rollback info is registered before any side effect, so a failure while
            // fetching leaves both flags false and rollback does nothing.
            executionToken.SetRollbackInfo(rollbackInfo);

            var protectionPeriods = _protectionPeriodsManager.GetAgentProtectionPeriods(parameters.TenantId, parameters.PeriodStart, parameters.PeriodEnd);
            executionToken.Report(33);

            Directory.CreateDirectory(_configDataProvider.Multitenancy.ProtectionPeriodsReportsFolderPath);
            // A fresh GUID file name keeps each report from overwriting another one in the shared
            // folder.
            var reportFile = new FileInfo(Path.Combine(_configDataProvider.Multitenancy.ProtectionPeriodsReportsFolderPath, $"{Guid.NewGuid()}.csv"));

            // The false argument truncates rather than appends, the buffer is 131072 bytes (128
            // KiB), and the encoding writes UTF-8 without a byte order mark.
            using (var file = new StreamWriter(reportFile.FullName, false, EncodingUtf8NoBom, 131072))
            {
                // The flags are set as soon as the stream has created the file, so a write that
                // fails partway through still gets the partial file deleted on rollback.
                rollbackInfo.DeleteFile = true;
                rollbackInfo.FilePath = reportFile.FullName;
                executionToken.SetRollbackInfo(rollbackInfo);

                var csvUtils = new CsvUtils(Delimiter);

                // async save entries to file line by line
                foreach (AgentProtectionPeriodInfo entry in protectionPeriods)
                {
                    // Column order is tenant id, tenant name, VM id, VM name, start, stop. Only
                    // the names are escaped. A null timestamp leaves an empty field between two
                    // delimiters; other timestamps are converted to UTC and written in the
                    // round-trip "O" format.
                    StringBuilder sb = new StringBuilder();

                    sb.Append(entry.TenantId);
                    sb.Append(Delimiter);
                    sb.Append(csvUtils.EscapeField(entry.TenantName));
                    sb.Append(Delimiter);
                    sb.Append(entry.VmId);
                    sb.Append(Delimiter);
                    sb.Append(csvUtils.EscapeField(entry.VmName));
                    sb.Append(Delimiter);
                    sb.Append(entry.ProtectionStartedTimestamp?.ToUniversalTime().ToString("O"));
                    sb.Append(Delimiter);
                    sb.Append(entry.ProtectionStoppedTimestamp?.ToUniversalTime().ToString("O"));

                    await file.WriteLineAsync(sb.ToString());
                }
            }

            executionToken.Report(66);

            // add report info record to db and get ID
            var reportInfo = _tenantsDataProvider.AddReportInfo(new Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy.ReportInfo()
            {
                ReportId = Guid.NewGuid().ToString(),
                CreationTaskId = executionToken.TaskInfo.Id,
                FileName = reportFile.Name,
            });
            rollbackInfo.DeleteReportInfoRecord = true;
            // The id is stored only after AddReportInfo returns, so rollback removes exactly the
            // row this run added.
            rollbackInfo.ReportInfoRecordId = reportInfo.Id;
            executionToken.SetRollbackInfo(rollbackInfo);

            // The result carries the string ReportId generated above, not the numeric database Id.
            return new SaveProtectionReportTaskResult
            {
                Id = reportInfo.ReportId,
            };
        }

        /// <summary>
        /// Performs operation rollback
        /// </summary>
        /// <param name="rollbackToken">Operation rollback token</param>
        protected override Task PerformRollbackAsyncCore(TaskRollbackToken<SaveProtectionReportToFileRollbackInfo> rollbackToken)
        {
            var rb = rollbackToken.RollbackInfo;
            // Missing rollback info means nothing was recorded to undo.
            if (rb == null)
            {
                return Task.CompletedTask;
            }

            if (rb.DeleteReportInfoRecord)
            {
                // Calling Value relies on the id being set whenever the flag is true;
                // InvokeAsyncCore sets both together.
                _tenantsDataProvider.RemoveReportInfo(rb.ReportInfoRecordId.Value);
            }

            if (rb.DeleteFile)
            {
                File.Delete(rb.FilePath);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// UTF8Encoding with BOM emission disabled, shared by every report file.
        /// </summary>
        private static readonly Encoding EncodingUtf8NoBom = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
    }

    /// <summary>
    /// Parameters for save protection period report to file task
    /// </summary>
    public class SaveProtectionReportToFileParameters
    {
        /// <summary>
        /// Tenant Id
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// Protection events starting date
        /// </summary>
        public DateTime? PeriodStart { get; set; }

        /// <summary>
        /// Protection events ending date
        /// </summary>
        public DateTime? PeriodEnd { get; set; }
    }

    /// <summary>
    /// Rollback Info for save protection period report to file task
    /// </summary>
    public class SaveProtectionReportToFileRollbackInfo
    {
        /// <summary>
        /// These XmlElement names fix the serialized element names, so renaming a property does not
        /// change them.
        /// </summary>
        [XmlElement("deleteFile")]
        public bool DeleteFile { get; set; }

        [XmlElement("filePath")]
        public string FilePath { get; set; }

        [XmlElement("deleteReportInfoRecord")]
        public bool DeleteReportInfoRecord { get; set; }

        [XmlElement("reportInfoRecordId")]
        public ulong? ReportInfoRecordId { get; set; }
    }
}
