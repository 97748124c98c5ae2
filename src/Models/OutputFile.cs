using System.Collections.ObjectModel;

namespace PdfChokipeta.Models;

/// <summary>保存するときに 1 つの PDF になる、ページの並び。</summary>
public sealed class OutputFile : ObservableObject
{
    private string _name = "";
    private bool _isFirst;
    private bool _isLast;
    private IReadOnlyList<SourceRun> _runs = [];

    public ObservableCollection<PageItem> Pages { get; } = [];

    /// <summary>除外されていない、保存されるページ。</summary>
    public IEnumerable<PageItem> IncludedPages => Pages.Where(p => !p.IsExcluded);

    public bool HasIncludedPages => IncludedPages.Any();

    /// <summary>拡張子を除いたファイル名。</summary>
    public string Name
    {
        get => _name;
        private set => SetField(ref _name, value);
    }

    public bool IsFirst
    {
        get => _isFirst;
        internal set => SetField(ref _isFirst, value);
    }

    public bool IsLast
    {
        get => _isLast;
        internal set => SetField(ref _isLast, value);
    }

    /// <summary>同じ出典から続くページのかたまり。</summary>
    public IReadOnlyList<SourceRun> Runs
    {
        get => _runs;
        private set => SetField(ref _runs, value);
    }

    public void SetAutoName(string name) => Name = name;

    /// <summary>
    /// Points every page at this output, numbers the included pages 1..n (excluded pages get 0),
    /// lets every page but the last be cut after, and rebuilds the runs.
    /// </summary>
    public void Refresh()
    {
        var number = 0;
        for (var i = 0; i < Pages.Count; i++)
        {
            var page = Pages[i];
            page.Output = this;
            page.OutputPageNumber = page.IsExcluded ? 0 : ++number;
            page.CanCutAfter = i < Pages.Count - 1;
        }

        Runs = SourceRun.Split(Pages).ToList();
    }
}
