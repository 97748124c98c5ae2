using System.IO;
using PdfChokipeta.Models;
using PdfChokipeta.Services;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PdfChokipeta.Tests;

public sealed class PdfSaveServiceTests
{
    /// <summary>A PDF whose pages are told apart by their widths.</summary>
    private static string MakePdf(string folder, string name, params int[] widths)
    {
        using var document = new PdfDocument();
        foreach (var width in widths)
        {
            document.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
        }

        var path = Path.Combine(folder, name + ".pdf");
        document.Save(path);
        return path;
    }

    private static double[] Widths(string path)
    {
        using var document = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        return [.. document.Pages.Cast<PdfPage>().Select(p => p.Width.Point)];
    }

    [Fact]
    public void Save_WritesIncludedPagesInOrderUnderAutoNames()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var workspace = new Workspace();
        workspace.AddSources(
            [workspace.RegisterSource(MakePdf(folder, "a", 101, 102), 2),
             workspace.RegisterSource(MakePdf(folder, "b", 201, 202), 2)],
            AddMode.AppendToLast);
        var pages = workspace.Outputs[0].Pages.ToList();
        workspace.ToggleExcluded([pages[1]]);
        workspace.CutAfter(pages[2]);

        new PdfSaveService().Save(workspace.SavableOutputs, folder);

        Assert.Equal([101, 201], Widths(Path.Combine(folder, "a_結合.pdf")));
        Assert.Equal([202], Widths(Path.Combine(folder, "b_編集.pdf")));
        Directory.Delete(folder, true);
    }
}
