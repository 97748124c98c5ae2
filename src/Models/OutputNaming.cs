/*
 * Derives an automatic name for each output file from the source documents of its pages. Names
 * that would collide are numbered in list order.
 */
namespace PdfChokipeta.Models;

public static class OutputNaming
{
    public static void AssignAutoNames(IReadOnlyList<OutputFile> outputs)
    {
        var info = outputs.Select(BaseNameOf).ToList();
        var extra = new Dictionary<string, int>();
        for (var i = 0; i < outputs.Count; i++)
        {
            var (baseName, isComposite) = info[i];
            string name;
            // When two or more outputs share a base name, each gets a running suffix in list
            // order. For example, two outputs taken only from report become report_1 and report_2.
            if (info.Count(b => b.BaseName == baseName) > 1)
            {
                extra[baseName] = extra.GetValueOrDefault(baseName) + 1;
                name = $"{baseName}_{extra[baseName]}";
            }
            else
            {
                // A unique name gets _編集 appended unless it already carries _結合, so it never
                // equals the bare source base name.
                name = isComposite ? baseName : baseName + "_編集";
            }
            outputs[i].SetAutoName(name);
        }
    }

    private static (string BaseName, bool IsComposite) BaseNameOf(OutputFile output)
    {
        // An output with no pages gets an empty base name, so it is named _編集, or _1, _2 and so on
        // when there are several.
        if (output.Pages.Count == 0)
        {
            return ("", false);
        }
        var first = output.Pages[0].Source;
        // Any page from a different source than the first makes the output composite.
        var composite = output.Pages.Any(p => p.Source != first);
        return (composite ? first.BaseName + "_結合" : first.BaseName, composite);
    }
}
