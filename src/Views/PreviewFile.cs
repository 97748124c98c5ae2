/*
 * Wraps one planned output file for the preview by turning its included pages into numbered
 * PreviewPage objects, each sized by the caller-supplied function.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PdfChokipeta.Models;

namespace PdfChokipeta.Views;

/// <summary>プレビューで切り替える、出力予定のファイル 1 個分。</summary>
public sealed class PreviewFile
{
    public PreviewFile(OutputFile output, Func<PageItem, Size> getPageSize)
    {
        Output = output;

        // Materialized once so the same count serves as the total in every page's caption.
        var included = output.IncludedPages.ToList();

        // Numbers are 1-based: the third of five included pages becomes number 3 with total 5.
        Pages = included.Select((page, i) => new PreviewPage(page, i + 1, included.Count, getPageSize(page)))
                        .ToList();
    }

    /// <summary>仕分け先の出力ファイル。保存時はこの Name に .pdf を足して使う。</summary>
    public OutputFile Output { get; }

    public IReadOnlyList<PreviewPage> Pages { get; }

    /// <summary>一覧に出す名前。</summary>
    public string FileName => Output.Name + ".pdf";

    /// <summary>一覧の下に添える情報。</summary>
    public string Detail => Pages.Count == 0 ? "すべて除外（保存されません）" : $"{Pages.Count} ページ";
}
