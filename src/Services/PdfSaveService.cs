using System.IO;
using PdfChokipeta.Models;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PdfChokipeta.Services;

/// <summary>
/// 出力ファイルを PDFsharp で新しい PDF として書き出す。
/// </summary>
public sealed class PdfSaveService
{
    /// <summary>
    /// Writes each output's included pages, in order, to "<c>Name</c>.pdf" in folder, opening each
    /// source file once. Errors from PDFsharp or the file system reach the caller.
    /// </summary>
    public void Save(IReadOnlyList<OutputFile> outputs, string folder)
    {
        var sources = new Dictionary<string, PdfDocument>();
        try
        {
            foreach (var output in outputs)
            {
                using var document = new PdfDocument();
                foreach (var page in output.IncludedPages)
                {
                    var path = page.Source.FilePath;
                    if (!sources.TryGetValue(path, out var source))
                    {
                        source = PdfReader.Open(path, PdfDocumentOpenMode.Import);
                        sources[path] = source;
                    }

                    document.AddPage(source.Pages[page.PageIndex]);
                }

                document.Save(Path.Combine(folder, output.Name + ".pdf"));
            }
        }
        finally
        {
            foreach (var source in sources.Values)
            {
                source.Dispose();
            }
        }
    }
}
