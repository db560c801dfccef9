/*
 * Describes a security group by id, name and owning project id, printed as key=value text.
 */
namespace OpenstackClient.Model
{
    public class SecurityGroupDetails
    {
        public string Id {get;set;}
        public string Name { get; set; }
        public string ProjectId { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, ProjectId={ProjectId}";
		}
	}
}
