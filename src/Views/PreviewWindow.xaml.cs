/*
 * Lists the planned output files and shows the selected file's pages at a chosen zoom. Selecting a
 * file and changing the zoom both end in ApplyZoom. ApplyZoom resizes the page boxes, fits the
 * list width, cancels any earlier render pass and renders images at the new pixel width. The zoom
 * buttons, Ctrl+wheel and Ctrl+plus/minus all set ZoomBox.SelectedIndex, so
 * ZoomBox_SelectionChanged alone stores the zoom and saves it to settings. Only Save sets
 * DialogResult to true, and closing cancels any pending render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PdfChokipeta.Models;
using PdfChokipeta.Services;
using PdfChokipeta.Settings;

namespace PdfChokipeta.Views;

/// <summary>
/// 整理の結果を、保存する前に見るための窓。
/// [保存] を押したときだけ DialogResult が true になる。
/// </summary>
public partial class PreviewWindow : Window
{
    /// <summary>ズーム率の候補。</summary>
    private static readonly double[] ZoomLevels = { 0.25, 0.5, 0.75, 1.00, 1.50, 2.00 };

    /// <summary>はじめのズーム率。</summary>
    private const double DefaultZoom = 0.50;

    /// <summary>描く画像の横幅の上限（ピクセル）。</summary>
    private const uint MaxRenderWidth = 3000;

    /// <summary>ページの箱のまわりの余白。</summary>
    private const double PageMargin = 24;

    private readonly PageImageService _images;
    /// <summary>
    /// Always one of ZoomLevels: the constructor accepts the saved value only if it is in the list,
    /// and the zoom handler reads it from the array.
    /// </summary>
    private double _zoom;

    /// <summary>ページを描いている最中なら、進みかけの仕事を止める。拡縮を何度も回したときに別々の画像が入らないようにする。</summary>
    private CancellationTokenSource? _renderCancellation;

    /// <param name="initial">開いたときに選んでおく出力ファイル。</param>
    public PreviewWindow(
        IReadOnlyList<OutputFile> outputs,
        OutputFile initial,
        PageImageService images)
    {
        _images = images;
        InitializeComponent();

        // Outputs with no pages still get an entry, so they appear in the list with their "all
        // excluded" detail.
        var files = outputs.Select(o => new PreviewFile(o, images.GetPageSize)).ToList();

        // ページがない出力ファイルは保存されないので、合計には数えない。
        var saved = files.Where(f => f.Pages.Count > 0).ToList();
        SummaryText.Text = $"{saved.Count} 個のファイル ／ 合計 {saved.Sum(f => f.Pages.Count)} ページが保存されます";

        // The saved value is matched by exact equality; anything else falls back to 0.5, so
        // IndexOf below never returns -1.
        _zoom = ZoomLevels.Contains(AppSettings.Current.PreviewZoom)
            ? AppSettings.Current.PreviewZoom
            : DefaultZoom;
        // Labels keep the array's order, for example 0.75 → "75%", so SelectedIndex maps straight
        // back to ZoomLevels.
        ZoomBox.ItemsSource = ZoomLevels.Select(z => $"{z * 100:0}%").ToList();
        ZoomBox.SelectedIndex = Array.IndexOf(ZoomLevels, _zoom);

        FileList.ItemsSource = files;
        // Falls back to the first file when initial is not among the outputs. With no outputs,
        // nothing is selected and the page area stays unfilled.
        FileList.SelectedItem = files.FirstOrDefault(f => f.Output == initial) ?? files.FirstOrDefault();
    }

    /// <summary>いま左の一覧で選んでいるファイル。</summary>
    private PreviewFile? CurrentFile => FileList.SelectedItem as PreviewFile;

    private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (CurrentFile is not { } file)
        {
            return;
        }

        // Detail reads "all excluded (not saved)" when the file has no pages.
        FileTitle.Text = $"{file.FileName}（{file.Detail}）";
        PageList.ItemsSource = file.Pages;
        EmptyText.Visibility = file.Pages.Count == 0 ? Visibility.Visible : Visibility.Collapsed;

        // Each newly shown file starts at the top-left instead of keeping the previous file's
        // scroll position.
        PageScroll.ScrollToTop();
        PageScroll.ScrollToLeftEnd();

        ApplyZoom();
    }

    private void ZoomBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The index is -1 when the selection is cleared, and indexing ZoomLevels with it would
        // throw.
        if (ZoomBox.SelectedIndex < 0)
        {
            return;
        }

        _zoom = ZoomLevels[ZoomBox.SelectedIndex];
        AppSettings.Current.PreviewZoom = _zoom;
        ApplyZoom();
    }

    private void ZoomIn_Click(object sender, RoutedEventArgs e) => StepZoom(+1);

    private void ZoomOut_Click(object sender, RoutedEventArgs e) => StepZoom(-1);

    /// <summary>一段ずつズーム率を変える（Ctrl+ホイール／Ctrl+±）。</summary>
    private void StepZoom(int delta)
    {
        // Clamping holds the ends. At 200% (index 5), +1 stays at 5, so the selection does not
        // change and nothing re-renders.
        ZoomBox.SelectedIndex = Math.Clamp(ZoomBox.SelectedIndex + delta, 0, ZoomLevels.Length - 1);
    }

    /// <summary>
    /// ホイールはページを送り、[Ctrl] を押しながらのときはズームを変える。
    /// </summary>
    private void PageScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Without Ctrl the event is left unhandled, so the scroll viewer scrolls normally.
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
        {
            return;
        }

        // Any positive Delta is one step in, whatever its size. Marking the event handled stops
        // the page from also scrolling.
        StepZoom(e.Delta > 0 ? +1 : -1);
        e.Handled = true;
    }

    private void PageScroll_SizeChanged(object sender, SizeChangedEventArgs e) => FitLayoutWidth();

    /// <summary>いま出している拡大率でページを並べ直す。</summary>
    private async void ApplyZoom()
    {
        if (CurrentFile is not { } file)
        {
            return;
        }

        foreach (var page in file.Pages)
        {
            // Sizes must be updated before FitLayoutWidth, which reads DisplayWidth.
            page.SetZoom(_zoom);
        }

        FitLayoutWidth();

        // Cancels the earlier pass, which stops at its next token check instead of writing images
        // for an outdated zoom or file.
        _renderCancellation?.Cancel();
        _renderCancellation = new CancellationTokenSource();
        await RenderPagesAsync(file, _renderCancellation.Token);
    }

    /// <summary>一番広いページが余白ごと収まるよう、並べる幅の上限を決める。</summary>
    private void FitLayoutWidth()
    {
        // Falls back to 0 when no file is selected or the file has no pages.
        var widest = (CurrentFile?.Pages.Select(p => p.DisplayWidth) ?? Enumerable.Empty<double>())
                     .DefaultIfEmpty(0)
                     .Max();

        // ViewportWidth is 0 before the first layout, so ActualWidth is used then.
        var viewport = PageScroll.ViewportWidth > 0 ? PageScroll.ViewportWidth : PageScroll.ActualWidth;

        // The list is never narrower than the viewport. For example, with a viewport of 800 and a
        // widest page of 1190, MaxWidth becomes 1215.
        PageList.MaxWidth = Math.Max(viewport, widest + PageMargin + 1);
    }

    /// <summary>
    /// ページの画像を描き直す（拡縮・ファイルの切り替え）。
    /// 拡大率に合わせて描き直して、拡大しても粗くしない。
    /// </summary>
    private async Task RenderPagesAsync(PreviewFile file, CancellationToken cancellation)
    {
        // For example, 1.5 at 150% display scaling.
        var dpi = VisualTreeHelper.GetDpi(this).DpiScaleX;

        foreach (var page in file.Pages)
        {
            // Checked between pages and again after each render, so a pass that a newer one
            // cancelled while its render was awaited writes no stale image.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            // ズーム率に合わせた画素数。
            var width = (uint)Math.Min(
                MaxRenderWidth,
                Math.Ceiling(page.DisplayWidth * dpi));

            // いまの画像で足りるなら作り直さない。
            if (page.Image is not null && page.ImagePixelWidth >= width * 0.95)
            {
                continue;
            }

            var image = await _images.RenderAsync(page.Page, width);
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            // A null render leaves the current image and its recorded width unchanged.
            if (image is null)
            {
                continue;
            }

            page.Image = image;
            // Recorded so the next pass can compare against it.
            page.ImagePixelWidth = width;
        }
    }

    /// <summary>保存を選んで閉じる（保存そのものは呼び出し側が行う）。</summary>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes a window that was shown with ShowDialog.
        DialogResult = true;
    }

    /// <summary>保存しないで閉じる。</summary>
    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// [Esc] で保存しないまま閉じる。Ctrl + +／− でズームを変える。
    /// </summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

        switch (e.Key)
        {
            case Key.Escape:
                // Escape closes regardless of modifiers, and DialogResult stays unset.
                Close();
                break;

            case Key.Add:
            case Key.OemPlus:  // Ctrl + +
                // Without Ctrl the method returns before Handled is set, so the key reaches the
                // focused control.
                if (ctrl) StepZoom(+1); else return;
                break;

            case Key.Subtract:
            case Key.OemMinus:  // Ctrl + −
                if (ctrl) StepZoom(-1); else return;
                break;

            default:
                return;
        }

        // 扱ったキーは処理済みにする。
        e.Handled = true;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stops an in-flight render pass from assigning images after the window closes.
        _renderCancellation?.Cancel();
        base.OnClosed(e);
    }
}
