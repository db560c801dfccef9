/*
 * One key/value pair of a task's data, holding a reference back to its TaskDbModel.
 */
namespace Persistence.NHibernateDatabase.Scheme.Models.Tasks
{
    public class TaskDataItemDbModel
    {
        public virtual ulong Id { get; set; }
        public virtual string Key { get; set; }
        public virtual string Value { get; set; }
        public virtual TaskDbModel Task { get; set; }
    }
}
