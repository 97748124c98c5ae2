/*
 * Chooses whether added sources share one output or each get their own.
 */
namespace PdfChokipeta.Models;

public enum AddMode
{
    AppendToLast,
    SeparateFiles,
}
