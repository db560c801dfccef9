namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents VMS task info result.
    /// </summary>
    public class VmsTaskInfoResultDto : ResultDtoBase<TaskInfoDto>
    {
        /// <inheritdoc />
        public override TaskInfoDto Result
        {
            // Legacy API has a different name for the same parameter.
            get => TaskInfo;
            // Reading and writing Result both go to TaskInfo, so the "task" field on the base type
            // is left alone.
            set => TaskInfo = value;
        }
    }
}
