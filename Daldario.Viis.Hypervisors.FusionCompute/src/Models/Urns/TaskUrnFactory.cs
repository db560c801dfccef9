/*
 * Builds a TaskUrn from its string form behind the IUrnFactory interface.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

public class TaskUrnFactory : IUrnFactory<TaskUrn>
{
    public TaskUrn CreateNew(string urn)
    {
        return new TaskUrn(urn);
    }
}
