/// <summary>
/// Kind of a gallery file; the stand gallery shows only Image and PDF items.
/// </summary>
public enum EScreenGaleryResourceType
{
    Uncknown,
    Image,
    Video,
    PDF
}
