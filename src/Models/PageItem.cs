/*
 * Holds one page of an opened source document as shown in the thumbnail panel, and raises change
 * notifications for its selection, exclusion, output numbering, cut position and insert marker.
 * The position of the page in its source is fixed at construction. Its place in an output can be
 * changed only from inside the assembly, through the internal setters.
 */
using System.Windows.Media;

namespace PdfChokipeta.Models;

/// <summary>1 ページ分の情報。</summary>
public sealed class PageItem : ObservableObject
{
    private ImageSource _thumbnail;
    private bool _isSelected;
    private bool _isExcluded;
    private bool _canCutAfter;
    private int _outputPageNumber;
    private InsertPosition _insertMarker;

    /// <summary>
    /// pageIndex is 0-based, so pageIndex 11 of source A gives SourcePageNumber 12 and Label A-12.
    /// </summary>
    public PageItem(SourceDocument source, int pageIndex)
    {
        Source = source;
        PageIndex = pageIndex;
    }

    public SourceDocument Source { get; }

    /// <summary>出典ドキュメント内の 0 始まりのインデックス。</summary>
    public int PageIndex { get; }

    /// <summary>1 始まりのページ番号。</summary>
    public int SourcePageNumber => PageIndex + 1;

    /// <summary>「A-12」形式の出典＋ページ番号。</summary>
    public string Label => $"{Source.Label}-{SourcePageNumber}";

    /// <summary>いま属している出力ファイル。</summary>
    public OutputFile Output { get; internal set; }

    public ImageSource Thumbnail
    {
        get => _thumbnail;
        set => SetField(ref _thumbnail, value);
    }

    /// <summary>サムネイルの実ピクセル幅。</summary>
    public uint ThumbnailPixelWidth { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetField(ref _isSelected, value);
    }

    /// <summary>この出力から除外されているか。</summary>
    public bool IsExcluded
    {
        get => _isExcluded;
        internal set
        {
            // NumberText is computed from this flag and OutputPageNumber and has no backing field
            // of its own. Its change is raised only when SetField reports a real change, so
            // bindings showing 除外 or the number refresh.
            if (SetField(ref _isExcluded, value))
            {
                OnPropertyChanged(nameof(NumberText));
            }
        }
    }

    /// <summary>出力ファイル内での 1 始まりのページ番号。表示は <see cref="NumberText"/> を使う。</summary>
    public int OutputPageNumber
    {
        get => _outputPageNumber;
        internal set
        {
            // This has the same reason as IsExcluded: a renumbered page must refresh NumberText,
            // even though nothing assigns NumberText directly.
            if (SetField(ref _outputPageNumber, value))
            {
                OnPropertyChanged(nameof(NumberText));
            }
        }
    }

    /// <summary>サムネイル左上に出す文字。除外中のページは「除外」。</summary>
    public string NumberText => IsExcluded ? "除外" : OutputPageNumber.ToString();

    /// <summary>切る位置として成立するか。</summary>
    public bool CanCutAfter
    {
        get => _canCutAfter;
        internal set => SetField(ref _canCutAfter, value);
    }

    public InsertPosition InsertMarker
    {
        get => _insertMarker;
        set => SetField(ref _insertMarker, value);
    }
}
