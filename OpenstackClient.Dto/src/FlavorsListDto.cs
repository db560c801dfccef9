/*
 * Two wrappers around the same flavor details: a listing with an array plus "flavors_links", and a
 * single flavor under "flavor".
 */
using System.Text.Json.Serialization;

namespace OpenstackClient.Dto;

public class FlavorsListDto
{
    [JsonPropertyName("flavors")]
    public FlavorDetailsDto[] Flavors { get; set; }

    [JsonPropertyName("flavors_links")]
    public ServiceLinkDto[] Links { get; set; }
}

public class FlavorDto
{
    [JsonPropertyName("flavor")]
    public FlavorDetailsDto FlavorDetails { get; set; }
}
