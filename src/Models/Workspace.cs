/*
 * Holds the ordered list of output files, each a run of pages taken from registered source
 * documents, and performs every edit on that list. Each edit that changes the layout first records
 * a snapshot into an undo history, then mutates the outputs, then calls Refresh. Refresh sets
 * first and last flags, refreshes each output, reassigns automatic names and raises Changed. A
 * snapshot holds the output order, each output's page order and the set of excluded pages. Undo
 * and Redo fetch a stored snapshot, and Restore rebuilds the outputs from it. Clear wipes sources,
 * outputs and history together and cannot be undone.
 */
using System.Collections.ObjectModel;

namespace PdfChokipeta.Models;

public sealed class Workspace
{
    private readonly List<SourceDocument> _sources = [];
    private readonly UndoHistory<Snapshot> _history = new(100);

    public ObservableCollection<OutputFile> Outputs { get; } = [];

    public IEnumerable<PageItem> AllPages => Outputs.SelectMany(o => o.Pages);
    public IReadOnlyList<OutputFile> SavableOutputs => Outputs.Where(o => o.HasIncludedPages).ToList();
    public int IncludedPageCount => Outputs.Sum(o => o.IncludedPages.Count());
    public bool IsEmpty => Outputs.Count == 0;
    public bool CanUndo => _history.CanUndo;
    public bool CanRedo => _history.CanRedo;

    public event EventHandler? Changed;

    public SourceDocument RegisterSource(string filePath, int pageCount)
    {
        // Passes the current registration count, so the first source gets 0 and the next 1. Clear
        // restarts this numbering at 0.
        var source = new SourceDocument(_sources.Count, filePath, pageCount);
        _sources.Add(source);
        return source;
    }

    public IReadOnlyList<PageItem> AddSources(IReadOnlyList<SourceDocument> sources, AddMode mode)
    {
        // With no outputs yet, AppendToLast falls through and builds one new output that holds
        // every added page.
        if (mode == AddMode.AppendToLast && Outputs.Count > 0)
        {
            var last = Outputs[^1];
            return InsertSources(sources, mode, last, last.Pages.Count);
        }

        return AddSourcesAsNewOutput(sources, mode);
    }

    public IReadOnlyList<PageItem> InsertSources(IReadOnlyList<SourceDocument> sources, AddMode mode,
        OutputFile target, int index)
    {
        // Returns before RecordUndo, so an empty add stores no undo step.
        if (sources.Count == 0)
        {
            return [];
        }

        RecordUndo();
        var added = new List<PageItem>();

        if (mode == AddMode.AppendToLast)
        {
            // Clamping accepts any index. For example, 99 on a 5-page target becomes 5, which
            // appends at the end.
            index = Math.Clamp(index, 0, target.Pages.Count);
            foreach (var page in sources.SelectMany(CreatePages))
            {
                // The post-increment keeps the new pages consecutive and in source order.
                target.Pages.Insert(index++, page);
                added.Add(page);
            }
        }
        else
        {
            // IndexOf returns -1 for a target not in Outputs, so the new outputs then start at the
            // front.
            var outputIndex = Outputs.IndexOf(target) + 1;
            foreach (var source in sources)
            {
                var output = NewOutput(CreatePages(source));
                Outputs.Insert(outputIndex++, output);
                added.AddRange(output.Pages);
            }
        }

        Refresh();
        return added;
    }

    public IReadOnlyList<PageItem> AddSourcesAsNewOutput(IReadOnlyList<SourceDocument> sources, AddMode mode)
    {
        if (sources.Count == 0)
        {
            return [];
        }

        RecordUndo();

        // AppendToLast yields one page sequence covering all sources, while SeparateFiles yields
        // one sequence per source.
        IEnumerable<IEnumerable<PageItem>> outputs = mode == AddMode.AppendToLast
            ? [sources.SelectMany(CreatePages)]
            : sources.Select(CreatePages);

        var added = new List<PageItem>();
        foreach (var pages in outputs)
        {
            var output = NewOutput(pages);
            Outputs.Add(output);
            added.AddRange(output.Pages);
        }

        Refresh();
        return added;
    }

    /// <summary>
    /// Lazy, so every enumeration creates fresh PageItem objects. This is why callers collect pages
    /// from the built output rather than enumerating again.
    /// </summary>
    private static IEnumerable<PageItem> CreatePages(SourceDocument source) =>
        Enumerable.Range(0, source.PageCount).Select(i => new PageItem(source, i));

    private static OutputFile NewOutput(IEnumerable<PageItem> pages)
    {
        var output = new OutputFile();
        foreach (var page in pages)
        {
            output.Pages.Add(page);
        }

        return output;
    }

    /// <summary>
    /// Moves the pages, in workspace order, to index in target; index counts the pages as they
    /// stood before the move. An output the move empties goes.
    /// </summary>
    public void MovePages(IReadOnlyCollection<PageItem> pages, OutputFile target, int index)
    {
        var moved = pages.ToHashSet();
        var ordered = AllPages.Where(moved.Contains).ToList();
        // A move that would leave the layout unchanged returns early and records no undo step.
        if (ordered.Count == 0 || IsSamePosition(ordered, target, index))
        {
            return;
        }

        RecordUndo();
        // Moved pages that stood before index shift it left, as MoveOutput does for outputs.
        index = Math.Clamp(index, 0, target.Pages.Count);
        // Example: target A B C D E, moving B and D to index 4. Take(4) holds two moved pages, so
        // index becomes 2. After removal the target is A C E, and the insert gives A C B D E.
        index -= target.Pages.Take(index).Count(moved.Contains);
        foreach (var page in ordered)
        {
            page.Output.Pages.Remove(page);
        }

        foreach (var page in ordered)
        {
            target.Pages.Insert(index++, page);
        }

        // Only source outputs can empty here, because the target receives pages.
        RemoveEmptyOutputs();
        Refresh();
    }

    private static bool IsSamePosition(List<PageItem> ordered, OutputFile target, int index)
    {
        // True only when the pages already form a contiguous run in target, in workspace order,
        // and index falls inside the run or at either end. For a run at positions 2 and 3, indexes
        // 2, 3 and 4 all count as the same position.
        var start = target.Pages.IndexOf(ordered[0]);
        if (start < 0 || start + ordered.Count > target.Pages.Count)
        {
            return false;
        }

        for (var i = 0; i < ordered.Count; i++)
        {
            if (!ReferenceEquals(target.Pages[start + i], ordered[i]))
            {
                return false;
            }
        }

        return index >= start && index <= start + ordered.Count;
    }

    public void ToggleExcluded(IReadOnlyCollection<PageItem> pages)
    {
        if (pages.Count == 0)
        {
            return;
        }

        RecordUndo();
        // If any selected page is included, all become excluded. Only when all are already
        // excluded do they all become included.
        var exclude = pages.Any(p => !p.IsExcluded);
        foreach (var page in pages)
        {
            page.IsExcluded = exclude;
        }

        Refresh();
    }

    public void CutAfter(PageItem page)
    {
        var output = page.Output;
        if (output == null)
        {
            return;
        }

        var index = output.Pages.IndexOf(page);
        // A page that is not found, or the last page, returns early. Cutting after the last page
        // would create an empty output.
        if (index < 0 || index >= output.Pages.Count - 1)
        {
            return;
        }

        RecordUndo();
        // Copied to a list before removing, so the source collection is not changed while it is
        // being enumerated.
        var moved = output.Pages.Skip(index + 1).ToList();
        foreach (var p in moved)
        {
            output.Pages.Remove(p);
        }

        var outputIndex = Outputs.IndexOf(output) + 1;
        Outputs.Insert(outputIndex, NewOutput(moved));
        Refresh();
    }

    public void JoinWithPrevious(OutputFile output)
    {
        var index = Outputs.IndexOf(output);
        // Covers both -1 (not found) and 0 (the first output, which has no predecessor).
        if (index <= 0)
        {
            return;
        }

        RecordUndo();
        var previous = Outputs[index - 1];
        foreach (var page in output.Pages.ToList())
        {
            previous.Pages.Add(page);
        }

        output.Pages.Clear();
        Outputs.Remove(output);
        Refresh();
    }

    public void MoveOutput(OutputFile output, int index)
    {
        var current = Outputs.IndexOf(output);
        if (current < 0)
        {
            return;
        }

        // The index counts positions before removal. Example: five outputs, moving output 1 to
        // index 4 gives target 3, just before the output that stood at 4. Clamping keeps the
        // target a valid slot.
        var target = Math.Clamp(index > current ? index - 1 : index, 0, Outputs.Count - 1);
        if (target == current)
        {
            return;
        }

        RecordUndo();
        Outputs.Move(current, target);
        Refresh();
    }

    public void RemoveOutput(OutputFile output)
    {
        if (!Outputs.Contains(output))
        {
            return;
        }

        RecordUndo();
        foreach (var page in output.Pages)
        {
            // Detaches the pages so none keeps pointing at the removed output.
            page.Output = null;
        }

        Outputs.Remove(output);
        Refresh();
    }

    public void Clear()
    {
        foreach (var page in AllPages)
        {
            page.Output = null;
        }

        // No undo step is recorded here, and the history is cleared next. Changed is raised
        // directly, skipping Refresh's renaming.
        Outputs.Clear();
        _sources.Clear();
        _history.Clear();
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private void RemoveEmptyOutputs()
    {
        foreach (var output in Outputs.Where(o => o.Pages.Count == 0).ToList())
        {
            Outputs.Remove(output);
        }
    }

    /// <summary>
    /// Keeps the same OutputFile instances but copies their page lists into arrays, so later edits
    /// do not alter stored snapshots.
    /// </summary>
    private Snapshot TakeSnapshot() => new(
        Outputs.Select(o => (o, o.Pages.ToArray())).ToList(),
        AllPages.Where(p => p.IsExcluded).ToHashSet());

    private void RecordUndo() => _history.Record(TakeSnapshot());

    public void Undo()
    {
        if (_history.TryUndo(TakeSnapshot(), out var snapshot))
        {
            Restore(snapshot);
        }
    }

    public void Redo()
    {
        if (_history.TryRedo(TakeSnapshot(), out var snapshot))
        {
            Restore(snapshot);
        }
    }

    private void Restore(Snapshot snapshot)
    {
        // Captured before clearing, so pages that the restored layout drops can be found
        // afterwards.
        var previousPages = AllPages.ToList();
        Outputs.Clear();
        foreach (var (output, pages) in snapshot.Outputs)
        {
            // Each reused output is emptied and refilled in its snapshot order.
            output.Pages.Clear();
            foreach (var page in pages)
            {
                output.Pages.Add(page);
            }

            Outputs.Add(output);
        }

        var current = AllPages.ToHashSet();
        foreach (var page in previousPages.Where(p => !current.Contains(p)))
        {
            // Pages absent from the restored layout are detached.
            page.Output = null;
        }

        foreach (var page in current)
        {
            // Every placed page takes its exclusion state from the snapshot, which undoes toggles
            // as well as moves.
            page.IsExcluded = snapshot.Excluded.Contains(page);
        }

        Refresh();
    }

    private void Refresh()
    {
        for (var i = 0; i < Outputs.Count; i++)
        {
            Outputs[i].IsFirst = i == 0;
            Outputs[i].IsLast = i == Outputs.Count - 1;
            Outputs[i].Refresh();
        }

        // Names are assigned after the flags and per-output refresh, once the final order is
        // settled.
        OutputNaming.AssignAutoNames(Outputs);
        Changed?.Invoke(this, EventArgs.Empty);
    }

    private sealed record Snapshot(
        IReadOnlyList<(OutputFile Output, PageItem[] Pages)> Outputs,
        HashSet<PageItem> Excluded);
}
