/*
 * Holds one preview page: captions fixed at construction, a point size that SetZoom scales into
 * display width and height, and an image that the window swaps in. Image and the display sizes are
 * set through SetField. ImagePixelWidth is a plain property that the window reads and writes when
 * it decides whether to re-render.
 */
using System.Windows;
using System.Windows.Media;
using PdfChokipeta.Models;

namespace PdfChokipeta.Views;

/// <summary>プレビューの 1 ページ分。</summary>
public sealed class PreviewPage : ObservableObject
{
    /// <summary>このページのポイント相当の実寸（これにズーム率を掛ける）。</summary>
    private readonly Size _actualSize;

    private ImageSource? _image;
    private double _displayWidth;
    private double _displayHeight;

    public PreviewPage(PageItem page, int number, int total, Size actualSize)
    {
        _actualSize = actualSize;

        Page = page;
        // Shown under the page, for example "3 / 5".
        Caption = $"{number} / {total}";
        ToolTip = $"{number} / {total} ページ\n"
                + $"元: {page.Source.FileName} の {page.SourcePageNumber} ページ（{page.Label}）";
    }

    public PageItem Page { get; }
    public string Caption { get; }
    public string ToolTip { get; }

    /// <summary>画面に出している画像。ズームすると入れ替える（拡大率に合わせて作り直す）。</summary>
    public ImageSource? Image
    {
        get => _image;
        set => SetField(ref _image, value);
    }

    /// <summary>
    /// いま出している画像の横幅（ピクセル）。これより拡大して表示するときだけ作り直す。
    /// </summary>
    public uint ImagePixelWidth { get; set; }

    /// <summary>表示サイズ。置かれている箱もこれに合わせて変わるため、はみ出して崩れない。</summary>
    public double DisplayWidth
    {
        get => _displayWidth;
        private set => SetField(ref _displayWidth, value);
    }

    public double DisplayHeight
    {
        get => _displayHeight;
        private set => SetField(ref _displayHeight, value);
    }

    /// <summary>ズーム率を当てて、置く大きさを計算し直す。</summary>
    public void SetZoom(double zoom)
    {
        // Width and height are rounded separately; Math.Round rounds midpoints to even by default.
        // For example, a 595 by 842 point page at 0.25 gives 148.75 → 149 and 210.5 → 210.
        DisplayWidth = Math.Round(_actualSize.Width * zoom);
        DisplayHeight = Math.Round(_actualSize.Height * zoom);
    }
}
