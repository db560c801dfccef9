/*
 * Records a report's id, the id of the task that created it, and its file name.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.MultiTenancy
{
    public class ReportInfo
    {
        public virtual ulong Id { get; set; }
        public virtual string ReportId { get; set; }
        public virtual string CreationTaskId { get; set; }
        public virtual string FileName { get; set; }
    }
}
