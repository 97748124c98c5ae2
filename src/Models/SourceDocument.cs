/*
 * Describes one opened document by id, path and page count, and derives from its id a letter label
 * used in page labels.
 */
using System.IO;

namespace PdfChokipeta.Models;

/// <summary>アプリ内で開いている 1 つのドキュメント。</summary>
public sealed class SourceDocument
{
    public SourceDocument(int id, string filePath, int pageCount)
    {
        Id = id;
        FilePath = filePath;
        PageCount = pageCount;
        Label = ToLabel(id);
    }

    public int Id { get; }

    public string FilePath { get; }

    public string FileName => Path.GetFileName(FilePath);

    public string BaseName => Path.GetFileNameWithoutExtension(FilePath);

    public int PageCount { get; }

    /// <summary>ページ番号表示に使う A, B, C, … のラベル。</summary>
    public string Label { get; }

    private static string ToLabel(int id)
    {
        var label = "";
        // This is bijective base 26 on id+1. Id 0 gives A and id 25 gives Z. Id 26 starts with
        // n=27, which gives A, then n=1, which gives another A, so the label is AA.
        for (var n = id + 1; n > 0; n = (n - 1) / 26)
        {
            label = (char)('A' + (n - 1) % 26) + label;
        }
        return label;
    }
}
