/*
 * Keeps the page selection as the IsSelected flag on each workspace page rather than in a separate
 * set. It remembers an anchor page for range selection. Every public mutating method raises
 * Changed once after the flags are updated, even when no flag actually changed.
 */
namespace PdfChokipeta.Models;

/// <summary>
/// サムネイルパネルのページ選択。
/// </summary>
public sealed class PageSelection
{
    private readonly Workspace _workspace;
    private PageItem _anchor;

    public PageSelection(Workspace workspace)
    {
        _workspace = workspace;
    }

    public event EventHandler Changed;

    /// <summary>
    /// This is rebuilt on each access, in workspace page order.
    /// </summary>
    public IReadOnlyList<PageItem> Pages => [.. _workspace.AllPages.Where(p => p.IsSelected)];

    public bool IsEmpty => !_workspace.AllPages.Any(p => p.IsSelected);

    public void SelectOnly(PageItem page)
    {
        foreach (var p in _workspace.AllPages)
        {
            p.IsSelected = p == page;
        }
        _anchor = page;
        OnChanged();
    }

    public void Toggle(PageItem page)
    {
        page.IsSelected = !page.IsSelected;
        _anchor = page;
        OnChanged();
    }

    /// <summary>基点のページから <paramref name="page"/> までを一括選択する。</summary>
    public void SelectRangeTo(PageItem page)
    {
        var all = _workspace.AllPages.ToList();
        // If there is no anchor, or the anchor is no longer among the workspace pages, this falls
        // back to selecting only the target page.
        var anchor = _anchor == null ? -1 : all.IndexOf(_anchor);
        if (anchor < 0)
        {
            SelectOnly(page);
            return;
        }
        var target = all.IndexOf(page);
        // For an anchor at index 5 and a target at index 2, pages 2 through 5 are selected and
        // every other page is cleared. The anchor is not moved, so repeated range picks extend
        // from the same page.
        var low = Math.Min(anchor, target);
        var high = Math.Max(anchor, target);
        for (var i = 0; i < all.Count; i++)
        {
            all[i].IsSelected = i >= low && i <= high;
        }
        OnChanged();
    }

    public void SelectAll()
    {
        foreach (var p in _workspace.AllPages)
        {
            p.IsSelected = true;
        }
        OnChanged();
    }

    public void Clear()
    {
        foreach (var p in _workspace.AllPages)
        {
            p.IsSelected = false;
        }
        OnChanged();
    }

    private void OnChanged()
    {
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
