/*
 * Declares operations for picking a folder or files, and for saving bytes to a file and then
 * opening it.
 */
namespace LordaVan.Dashboard.Services;

public interface IFolderDialogService
{
    string? BrowseFolder(string title = "Select Folder");
    /// <summary>
    /// The filter string holds label|patterns pairs, with several patterns separated by semicolons.
    /// </summary>
    string[]? BrowseFiles(string title = "Select Files",
        string filter = "Script outputs|*.txt;*.csv;*.log;*.out;*.lst|All files|*.*");

    bool SaveAndOpen(byte[] data, string defaultFilename, string filter);
}
