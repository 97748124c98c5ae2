/*
 * Shows the about dialog: name, version and tagline fill fixed text blocks, and each pair in
 * _environment becomes a row of EnvironmentGrid. The same pairs make up the clipboard text, so a
 * new entry shows in both places.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PdfChokipeta.Views;

public partial class AboutWindow : Window
{
    /// <summary>
    /// The order here sets both the row order and the order of the copied lines.
    /// </summary>
    private readonly IReadOnlyList<(string Key, string Value)> _environment = new[]
    {
        ("バージョン", AppInfo.Version),
        ("OS", $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})")
    };

    public AboutWindow()
    {
        InitializeComponent();
        AppNameText.Text = AppInfo.DisplayName;
        VersionText.Text = "バージョン " + AppInfo.Version;
        TaglineText.Text = AppInfo.Tagline;

        for (var i = 0; i < _environment.Count; i++)
        {
            EnvironmentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            AddCell(_environment[i].Key, i, 0);
            AddCell(_environment[i].Value, i, 1);
        }
    }

    private void AddCell(string text, int row, int column)
    {
        // Keys get a right gap of 16 and the muted brush; both brush keys must exist as resources,
        // or FindResource throws.
        var isKey = column == 0;
        var block = new TextBlock
        {
            Text = text,
            FontSize = 13,
            Margin = new Thickness(0, 2, isKey ? 16 : 0, 2),
            TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)FindResource(isKey ? "SubTextBrush" : "TextBrush")
        };
        Grid.SetRow(block, row);
        Grid.SetColumn(block, column);
        EnvironmentGrid.Children.Add(block);
    }

    private void Copy_Click(object sender, RoutedEventArgs e)
    {
        // The name line comes first, then one "key: value" line per pair, joined with newlines.
        var lines = new[] { AppInfo.DisplayName }.Concat(_environment.Select(x => $"{x.Key}: {x.Value}"));
        try
        {
            Clipboard.SetText(string.Join("\n", lines));
            CopiedText.Visibility = Visibility.Visible;
        }
        catch
        {
            // Clipboard access can throw, so a failure shows a retry message instead of crashing.
            MessageBox.Show(this, "コピーできませんでした。もう一度お試しください。", AppInfo.DisplayName);
        }
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
