using System.IO;
using PdfChokipeta.Models;
using PdfChokipeta.Settings;

namespace PdfChokipeta.Tests;

/// <summary>The rules the jobs rest on: selection, runs, labels, history, version and settings.</summary>
public sealed class ModelTests
{
    [Fact]
    public void PageSelection_SelectsRangesFromAnchorAndToggles()
    {
        var workspace = new Workspace();
        workspace.AddSources([workspace.RegisterSource("a.pdf", 5)], AddMode.AppendToLast);
        var pages = workspace.Outputs[0].Pages;
        var selection = new PageSelection(workspace);

        selection.SelectOnly(pages[3]);
        selection.SelectRangeTo(pages[1]);
        Assert.Equal([pages[1], pages[2], pages[3]], selection.Pages);

        selection.Toggle(pages[2]);
        selection.SelectRangeTo(pages[4]);
        Assert.Equal([pages[2], pages[3], pages[4]], selection.Pages);

        selection.Clear();
        Assert.True(selection.IsEmpty);
    }

    [Fact]
    public void SourceRun_FormatsNumbersAndSplitsBySource()
    {
        Assert.Equal("1-2, 5, 8-10, 3, 2", SourceRun.FormatPageNumbers([1, 2, 5, 8, 9, 10, 3, 2]));
        Assert.Equal("", SourceRun.FormatPageNumbers([]));

        var a = new SourceDocument(0, "a.pdf", 3);
        var b = new SourceDocument(1, "b.pdf", 1);
        var runs = SourceRun.Split([new(a, 0), new(a, 1), new(b, 0), new(a, 2)]).ToList();
        Assert.Equal(["A  1-2", "B  1", "A  3"], runs.Select(r => r.Text));
    }

    [Fact]
    public void SourceDocument_LabelsGoPastZ()
    {
        Assert.Equal(["A", "Z", "AA", "AB", "BA"],
            new[] { 0, 25, 26, 27, 52 }.Select(id => new SourceDocument(id, "x.pdf", 1).Label));
    }

    [Fact]
    public void UndoHistory_DropsOldestPastCapacity()
    {
        var history = new UndoHistory<int>(2);
        history.Record(1);
        history.Record(2);
        history.Record(3);

        Assert.True(history.TryUndo(4, out var first));
        Assert.True(history.TryUndo(3, out var second));
        Assert.False(history.TryUndo(2, out _));
        Assert.Equal((3, 2), (first, second));
    }

    [Fact]
    public void GetVersion_DropsBuildMetadata()
    {
        Assert.Equal("1.2.0", AppInfo.GetVersion(typeof(ModelTests).Assembly));
    }

    [Fact]
    public void AppSettings_RoundTripsAndFallsBackToDefaults()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var path = Path.Combine(folder, "sub", "settings.json");
        var settings = AppSettings.Load(path);
        Assert.Equal((0.5, ThumbnailSize.Medium, AddMode.AppendToLast),
            (settings.PreviewZoom, settings.ThumbnailSize, settings.AddMode));

        settings.PreviewZoom = 1.5;
        settings.AddMode = AddMode.SeparateFiles;
        settings.Save();
        var loaded = AppSettings.Load(path);
        Assert.Equal((1.5, AddMode.SeparateFiles), (loaded.PreviewZoom, loaded.AddMode));

        File.WriteAllText(path, "{ not json");
        Assert.Equal(0.5, AppSettings.Load(path).PreviewZoom);
        Directory.Delete(folder, true);
    }
}
