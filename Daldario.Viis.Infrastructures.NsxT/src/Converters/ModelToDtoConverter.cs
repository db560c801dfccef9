/*
 * Maps a model tag back to a tag DTO, mirroring DtoToModelConverter.ToTag. A null tag yields null.
 */
using Daldario.Viis.Infrastructures.NsxT.Dto;

namespace Daldario.Viis.Infrastructures.NsxT.Converters;

public static class ModelToDtoConverter
{
    public static TagDto ToTag(Model.Tag tag)
    {
        if (tag == null)
        {
            return null;
        }

        return new TagDto()
        {
            Scope = tag.Scope,
            Tag = tag.TagName
        };
    }
}
