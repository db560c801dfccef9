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
            // Legacy API has a different name for the same parameter: the old "task" field is read
            // when the new "task_info" one is absent, as DtoExtensions.AsJob does.
            get => Task ?? TaskInfo;
            // Writing Result goes to TaskInfo, so the "task" field on the base type is left alone.
            set => TaskInfo = value;
        }
    }
}
