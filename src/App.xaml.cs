/*
 * Supplies shared display texts, the data folder name and a user-facing version string read from
 * the executing assembly's attributes.
 */
using System.Reflection;
using System.Windows;

namespace PdfChokipeta;
public partial class App : Application
{
}

public static class AppInfo
{
    public const string DisplayName = "PDF ちょきぺた";
    public const string Tagline = "PDF を切って、つなげて、並べ替え";
    public const string DataFolderName = "PdfChokipeta";

    public static string Version => GetVersion(Assembly.GetExecutingAssembly());

    public static string GetVersion(Assembly assembly)
    {
        var info = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion
            ?? assembly.GetName().Version?.ToString()
            ?? "不明";
        // Build metadata after '+' is dropped, so "1.2.0+abc" becomes "1.2.0"; a string without
        // '+' is returned unchanged.
        var plus = info.IndexOf('+');
        return plus < 0 ? info : info[..plus];
    }
}
