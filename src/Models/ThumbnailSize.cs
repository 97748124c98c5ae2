/*
 * Three thumbnail size steps, ordered from small to large.
 */
namespace PdfChokipeta.Models;

public enum ThumbnailSize
{
    Small,
    Medium,
    Large,
}
