/*
 * Supplies the dashboard with folder and file pickers and a way to save and open reports in the
 * WPF host. Both pickers run their dialogs through Dispatcher.Invoke because WPF dialogs must be
 * created on the UI thread. Every method catches its own exceptions: the pickers return null and
 * SaveAndOpen returns false. Reports are written under Documents\LordaVan\Reports and opened with
 * the shell's associated program.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace LordaVan.App;

public class FolderDialogService : LordaVan.Dashboard.Services.IFolderDialogService
{
    /// <summary>
    /// Resolved once per process, when the class is first used.
    /// </summary>
    private static readonly string ReportsDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        "LordaVan", "Reports");

    public string? BrowseFolder(string title = "Select Folder")
    {
        string? result = null;
        try
        {
            // Invoke blocks until the dialog closes, so result is set before the method returns.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // If the folder dialog throws, a file dialog is shown instead and the folder of
                // the chosen file is used.
                try
                {
                    var dialog = new Microsoft.Win32.OpenFolderDialog
                    {
                        Title = title,
                        Multiselect = false,
                    };
                    // ShowDialog returns bool?, and only true counts; cancelling leaves result
                    // null.
                    if (dialog.ShowDialog() == true)
                        result = dialog.FolderName;
                }
                catch
                {
                    var dialog = new Microsoft.Win32.OpenFileDialog
                    {
                        Title = "Select any file in the LMS output folder",
                        Filter = "Script outputs|*.txt;*.csv;*.log;*.out;*.lst;*.sql|All files|*.*",
                        CheckFileExists = true,
                    };
                    if (dialog.ShowDialog() == true)
                        result = Path.GetDirectoryName(dialog.FileName);
                }
            });
        }
        catch { }
        return result;
    }

    public string[]? BrowseFiles(string title = "Select Files",
        string filter = "Script outputs|*.txt;*.csv;*.log;*.out;*.lst;*.sql|All files|*.*")
    {
        string[]? result = null;
        try
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    Title = title,
                    Filter = filter,
                    Multiselect = true,
                };
                // FileNames holds the full path of every selected file.
                if (dialog.ShowDialog() == true)
                    result = dialog.FileNames;
            });
        }
        catch { }
        return result;
    }

    public bool SaveAndOpen(byte[] data, string defaultFilename, string filter)
    {
        try
        {
            Directory.CreateDirectory(ReportsDir);

            var outputPath = Path.Combine(ReportsDir, defaultFilename);

            // Avoids overwriting an existing report: "report.pdf" saved at 14:05:09 becomes
            // "report_140509.pdf".
            if (File.Exists(outputPath))
            {
                var name = Path.GetFileNameWithoutExtension(defaultFilename);
                var ext = Path.GetExtension(defaultFilename);
                outputPath = Path.Combine(ReportsDir, $"{name}_{DateTime.Now:HHmmss}{ext}");
            }

            File.WriteAllBytes(outputPath, data);
            // UseShellExecute lets the shell open the file with its default program.
            Process.Start(new ProcessStartInfo(outputPath) { UseShellExecute = true });
            return true;
        }
        catch
        {
            // Returns false on any failure, including a failed launch after the file has already
            // been written.
            return false;
        }
    }
}
