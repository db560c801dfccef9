namespace Daldario.Viis.Hypervisors.ImageValidation
{
    /// <summary>
    /// One image file named by an image description: its type, path and SHA-256 hash.
    /// </summary>
    public class ImageFileInfo
    {
        public ImageFileInfo(ImageFileType type, string filePath, string hash)
        {
            Type = type;
            FilePath = filePath;
            Hash = hash;
        }

        public ImageFileType Type { get; }
        public string FilePath { get; }
        public string Hash { get; }
    }
}
