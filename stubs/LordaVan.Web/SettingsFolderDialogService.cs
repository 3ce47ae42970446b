// Stand-in for the WPF app's file dialogs: a pick answers with the folder (or its files) named by the
// PickFolder setting, and SaveAndOpen writes into the ReportsDir setting without opening the file.
using LordaVan.Dashboard.Services;

namespace LordaVan.Web;

public sealed class SettingsFolderDialogService(string pickFolder, string reportsDir) : IFolderDialogService
{
    public string? BrowseFolder(string title = "Select Folder") => Directory.Exists(pickFolder) ? pickFolder : null;

    public string[]? BrowseFiles(string title = "Select Files",
        string filter = "Script outputs|*.txt;*.csv;*.log;*.out;*.lst|All files|*.*")
    {
        if (!Directory.Exists(pickFolder)) return null;
        // the dialog's first (default) filter picks the files
        var patterns = filter.Split('|').ElementAtOrDefault(1)?.Split(';') ?? ["*"];
        return patterns.SelectMany(p => Directory.GetFiles(pickFolder, p)).Distinct().Order().ToArray();
    }

    public bool SaveAndOpen(byte[] data, string defaultFilename, string filter)
    {
        Directory.CreateDirectory(reportsDir);
        File.WriteAllBytes(Path.Combine(reportsDir, defaultFilename), data);
        return true;
    }
}
