/*
 * Lists each top-level paragraph whose Tag is a string as a contents entry titled by that Tag.
 * Selecting an entry scrolls to its paragraph, and Escape closes the window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PdfChokipeta.Views;

public partial class HelpWindow : Window
{
    public sealed record ContentsEntry(string Title, Paragraph Heading);

    public HelpWindow()
    {
        InitializeComponent();
        TableOfContents.ItemsSource = Document.Blocks.OfType<Paragraph>()
            .Where(p => p.Tag is string)
            .Select(p => new ContentsEntry((string)p.Tag, p))
            .ToList();
    }

    private void TableOfContents_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (TableOfContents.SelectedItem is not ContentsEntry entry) return;

        // Jumping to the end first makes BringIntoView scroll upward, leaving the heading near the
        // top; UpdateLayout applies the new offset before that happens.
        FindScrollViewer(DocumentViewer)?.ScrollToEnd();
        DocumentViewer.UpdateLayout();
        entry.Heading.BringIntoView();
    }

    /// <summary>
    /// A depth-first search returns the first ScrollViewer found, or null, in which case the jump
    /// to the end is skipped.
    /// </summary>
    private static ScrollViewer? FindScrollViewer(DependencyObject root)
    {
        var count = VisualTreeHelper.GetChildrenCount(root);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(root, i);
            if (child is ScrollViewer viewer) return viewer;
            var found = FindScrollViewer(child);
            if (found is not null) return found;
        }

        return null;
    }
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape) Close();
    }
}
