/*
 * Splits a page sequence into runs of consecutive pages from the same source. Each run is
 * described by the source label followed by compressed page-number ranges, plus a tooltip with the
 * file name and page count.
 */
namespace PdfChokipeta.Models;

/// <summary>
/// 同じ出典ドキュメントから続くページのひとかたまり。
/// </summary>
public sealed class SourceRun
{
    public SourceRun(SourceDocument source, IReadOnlyList<PageItem> pages)
    {
        Source = source;
        Pages = pages;
    }

    public SourceDocument Source { get; }

    public IReadOnlyList<PageItem> Pages { get; }

    /// <summary>「A  12-34」のような短い説明。</summary>
    public string Text => Source.Label + "  " + FormatPageNumbers(Pages.Select(p => p.SourcePageNumber));

    public string ToolTip => $"{Source.FileName}（{Pages.Count} ページ）\nドラッグでまとめて移動";

    /// <summary>昇順のページ番号を「1-2, 5, 8-10」の形にまとめる。</summary>
    public static string FormatPageNumbers(IEnumerable<int> numbers)
    {
        var parts = new List<string>();
        int? start = null;
        int? previous = null;
        void Flush()
        {
            if (start == null)
            {
                return;
            }
            parts.Add(start == previous ? $"{start}" : $"{start}-{previous}");
        }
        foreach (var number in numbers)
        {
            // Only a number exactly one above the previous one extends the range. A gap, a repeat
            // or a descent closes it, so 1,2,5,8,9,10 gives 1-2, 5, 8-10 and 3,2 gives 3, 2.
            if (previous != null && number == previous + 1)
            {
                previous = number;
                continue;
            }
            Flush();
            start = number;
            previous = number;
        }
        // This closes the last range. An empty input leaves parts empty, so the result is an empty
        // string.
        Flush();
        return string.Join(", ", parts);
    }

    /// <summary>ページの並びを、連続する同じ出典ごとのかたまりに分ける。</summary>
    public static IEnumerable<SourceRun> Split(IEnumerable<PageItem> pages)
    {
        var current = new List<PageItem>();
        foreach (var page in pages)
        {
            // A source that reappears after a different one starts a new run, so sources A,A,B,A
            // give three runs.
            if (current.Count > 0 && current[0].Source != page.Source)
            {
                yield return new SourceRun(current[0].Source, current);
                // A new list is needed because the run just yielded keeps a reference to the old
                // one, and clearing that list would empty the run.
                current = [];
            }
            current.Add(page);
        }
        if (current.Count > 0)
        {
            yield return new SourceRun(current[0].Source, current);
        }
    }
}
