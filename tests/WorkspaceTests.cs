using PdfChokipeta.Models;

namespace PdfChokipeta.Tests;

/// <summary>Workspace as the main window drives it: sources registered, then added and edited.</summary>
public sealed class WorkspaceTests
{
    private readonly Workspace _workspace = new();

    private SourceDocument Source(string name, int pages) => _workspace.RegisterSource($"/in/{name}.pdf", pages);

    private string[] Labels(int output) => [.. _workspace.Outputs[output].Pages.Select(p => p.Label)];

    private string[] Names => [.. _workspace.Outputs.Select(o => o.Name)];

    [Fact]
    public void AddSources_AppendsToLastOrMakesOneOutputPerSource()
    {
        _workspace.AddSources([Source("a", 2)], AddMode.AppendToLast);
        _workspace.AddSources([Source("b", 1)], AddMode.AppendToLast);
        Assert.Equal(["A-1", "A-2", "B-1"], Labels(0));
        Assert.Equal(["a_結合"], Names);

        _workspace.AddSources([Source("c", 1), Source("a2", 1)], AddMode.SeparateFiles);
        Assert.Equal(["a_結合", "c_編集", "a2_編集"], Names);
    }

    [Fact]
    public void InsertSources_PutsPagesAtIndexOrNewOutputsAfterTarget()
    {
        _workspace.AddSources([Source("a", 2), Source("a", 1)], AddMode.SeparateFiles);
        var first = _workspace.Outputs[0];

        var added = _workspace.InsertSources([Source("b", 2)], AddMode.AppendToLast, first, 1);
        Assert.Equal(["C-1", "C-2"], added.Select(p => p.Label));
        Assert.Equal(["A-1", "C-1", "C-2", "A-2"], Labels(0));

        _workspace.InsertSources([Source("c", 1)], AddMode.SeparateFiles, first, 0);
        Assert.Equal(["D-1"], Labels(1));
        Assert.Equal(["a_結合", "c_編集", "a_編集"], Names);
    }

    [Fact]
    public void CutAfter_SplitsOutputButNotAfterLastPage()
    {
        _workspace.AddSources([Source("a", 3)], AddMode.AppendToLast);
        var pages = _workspace.Outputs[0].Pages.ToList();

        _workspace.CutAfter(pages[2]);
        Assert.Single(_workspace.Outputs);

        _workspace.CutAfter(pages[0]);
        Assert.Equal(["A-1"], Labels(0));
        Assert.Equal(["A-2", "A-3"], Labels(1));
        Assert.Equal(["a_1", "a_2"], Names);
        Assert.Same(_workspace.Outputs[1], pages[1].Output);
        Assert.Equal([false, true, false], pages.Select(p => p.CanCutAfter));
        Assert.Equal([1, 1, 2], pages.Select(p => p.OutputPageNumber));
        Assert.True(_workspace.Outputs[0].IsFirst);
        Assert.True(_workspace.Outputs[1].IsLast);
    }

    [Fact]
    public void JoinMoveAndRemoveOutputs()
    {
        _workspace.AddSources([Source("a", 1), Source("b", 1), Source("c", 1)], AddMode.SeparateFiles);
        var (a, b, c) = (_workspace.Outputs[0], _workspace.Outputs[1], _workspace.Outputs[2]);

        _workspace.MoveOutput(a, 3);
        Assert.Equal([b, c, a], _workspace.Outputs);
        Assert.True(a.IsLast);

        _workspace.JoinWithPrevious(c);
        Assert.Equal([b, a], _workspace.Outputs);
        Assert.Equal(["B-1", "C-1"], Labels(0));

        var removed = a.Pages[0];
        _workspace.RemoveOutput(a);
        Assert.Equal([b], _workspace.Outputs);
        Assert.Null(removed.Output);
    }

    [Fact]
    public void MovePages_MovesForwardWithinAnOutput()
    {
        _workspace.AddSources([Source("a", 4)], AddMode.AppendToLast);
        var pages = _workspace.Outputs[0].Pages;

        _workspace.MovePages([pages[1], pages[0]], _workspace.Outputs[0], 3);
        Assert.Equal(["A-3", "A-1", "A-2", "A-4"], Labels(0));
        Assert.Equal([1, 2, 3, 4], pages.Select(p => p.OutputPageNumber));
    }

    [Fact]
    public void MovePages_RemovesEmptiedOutputAndUndoBringsItBack()
    {
        _workspace.AddSources([Source("a", 2), Source("b", 1)], AddMode.SeparateFiles);
        var b = _workspace.Outputs[1];

        _workspace.MovePages([b.Pages[0]], _workspace.Outputs[0], 1);
        Assert.Equal(["A-1", "B-1", "A-2"], Labels(0));
        Assert.Single(_workspace.Outputs);

        _workspace.Undo();
        Assert.Equal(["A-1", "A-2"], Labels(0));
        Assert.Same(b, _workspace.Outputs[1]);
        Assert.Equal(["B-1"], Labels(1));
    }

    [Fact]
    public void MovePages_OntoOwnPlaceRecordsNothing()
    {
        _workspace.AddSources([Source("a", 3)], AddMode.AppendToLast);
        var pages = _workspace.Outputs[0].Pages;

        _workspace.MovePages([pages[1]], _workspace.Outputs[0], 2);
        Assert.Equal(["A-1", "A-2", "A-3"], Labels(0));

        _workspace.Undo();
        Assert.True(_workspace.IsEmpty);
    }

    [Fact]
    public void ToggleExcluded_ExcludesMixedSelectionThenIncludesIt()
    {
        _workspace.AddSources([Source("a", 3)], AddMode.AppendToLast);
        var pages = _workspace.Outputs[0].Pages.ToList();
        _workspace.ToggleExcluded([pages[0]]);

        _workspace.ToggleExcluded([pages[0], pages[1]]);
        Assert.Equal([true, true, false], pages.Select(p => p.IsExcluded));
        Assert.Equal(["除外", "除外", "1"], pages.Select(p => p.NumberText));
        Assert.Equal(1, _workspace.IncludedPageCount);

        _workspace.ToggleExcluded([pages[0], pages[1]]);
        Assert.Equal([false, false, false], pages.Select(p => p.IsExcluded));

        _workspace.ToggleExcluded(pages);
        Assert.Empty(_workspace.SavableOutputs);
    }

    [Fact]
    public void UndoRedo_RestoreOrderAndExclusion()
    {
        _workspace.AddSources([Source("a", 3)], AddMode.AppendToLast);
        var pages = _workspace.Outputs[0].Pages.ToList();
        _workspace.ToggleExcluded([pages[1]]);
        _workspace.CutAfter(pages[0]);

        _workspace.Undo();
        _workspace.Undo();
        Assert.Equal(["A-1", "A-2", "A-3"], Labels(0));
        Assert.False(pages[1].IsExcluded);
        Assert.True(_workspace.CanRedo);

        _workspace.Redo();
        _workspace.Redo();
        Assert.True(pages[1].IsExcluded);
        Assert.Equal(["A-2", "A-3"], Labels(1));
        Assert.False(_workspace.CanRedo);
    }

    [Fact]
    public void Clear_EmptiesWorkspaceAndHistory()
    {
        _workspace.AddSources([Source("a", 1)], AddMode.AppendToLast);
        _workspace.Clear();
        Assert.True(_workspace.IsEmpty);
        Assert.False(_workspace.CanUndo);
        Assert.Equal("A", Source("b", 1).Label);
    }
}
