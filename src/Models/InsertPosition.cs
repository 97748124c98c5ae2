/*
 * Lists three relative positions: none, before, and after a reference item.
 */
namespace PdfChokipeta.Models;

public enum InsertPosition
{
    None,
    Before,
    After,
}
