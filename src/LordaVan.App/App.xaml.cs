/*
 * Prepares the WPF application before any window uses it. It sets the QuestPDF licence,
 * initializes the native SQLite provider, creates a per-user data folder under
 * LocalApplicationData and sends Serilog output to daily rolling files there and to trace output.
 * It then obtains a database key kept encrypted with Windows DPAPI for the current user, moving
 * any plain-text key file into protected form. It passes that key, the data folder and the bundled
 * public key to AddLordaVan, and publishes the finished container through the static Services
 * property.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Components.WebView.Wpf;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using LordaVan.Core.Interfaces;
using LordaVan.Dashboard.Host;
using LordaVan.Dashboard.Services;
using LordaVan.Engine.Mappers;
using LordaVan.Engine.Policy;
using LordaVan.Engine.Services;
using LordaVan.Infrastructure.Data;
using LordaVan.Infrastructure.Services;
using LordaVan.License;
using LordaVan.Reports.Generators;
using QuestPDF.Infrastructure;
using Serilog;

namespace LordaVan.App;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Holds null until OnStartup finishes building the container, so anything reading it, such as
    /// MainWindow's constructor, must run after startup.
    /// </summary>
    public static IServiceProvider Services { get; private set; } = null!;

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
        base.OnStartup(e);

        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
        // Registers the native SQLite provider; this has to happen before any SQLite connection is
        // opened.
        SQLitePCL.Batteries_V2.Init();

        var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LordaVan");
        // Must run first because the key files and the logs folder live inside this folder;
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(dataDir);

        // The daily interval puts a date into "lordavan-.log" for each file, and the last 14 files
        // are kept; 1024 * 1024 * 1024 caps each file at 1 GiB.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .WriteTo.File(Path.Combine(dataDir, "logs", "lordavan-.log"),
                rollingInterval: RollingInterval.Day, retainedFileCountLimit: 14,
                fileSizeLimitBytes: 1024 * 1024 * 1024, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext}: {Message:lj}{NewLine}{Exception}")
            .WriteTo.Trace(outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
            .CreateLogger();

        var dbKey = GetOrCreateDbKey(dataDir);

        var services = new ServiceCollection();
        // With dispose: true, disposing the provider also flushes and closes the static Serilog
        // logger.
        services.AddLogging(builder => builder.AddSerilog(dispose: true));
        services.AddLordaVan(dataDir, dbKey, LoadPublicKey());
        services.AddSingleton<IFolderDialogService, FolderDialogService>();
        services.AddWpfBlazorWebView();

        // Assigned last, so Services is only published once every registration is in place.
        Services = services.BuildServiceProvider();
    }

    private static string LoadPublicKey()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "keys", "public.xml");
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    private static string GetOrCreateDbKey(string dataDir)
    {
        var keyPath = Path.Combine(dataDir, ".dbkey");
        var protectedKeyPath = Path.Combine(dataDir, ".dbkey.protected");

        // The protected file takes precedence; if reading or decrypting it throws, the code moves
        // on to the plain file or a fresh key, and that key overwrites the protected file.
        if (File.Exists(protectedKeyPath))
        {
            try
            {
                var encrypted = File.ReadAllBytes(protectedKeyPath);
                var decrypted = System.Security.Cryptography.ProtectedData.Unprotect(
                    encrypted, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return System.Text.Encoding.UTF8.GetString(decrypted).Trim();
            }
            catch { /* fall through to re-create */ }
        }

        // Moves a plain-text key into the protected file; if the delete fails, the protected file
        // is still found first on the next start.
        if (File.Exists(keyPath))
        {
            var legacyKey = File.ReadAllText(keyPath).Trim();
            SaveProtectedKey(protectedKeyPath, legacyKey);
            try { File.Delete(keyPath); } catch { }
            return legacyKey;
        }

        // 32 random bytes become a 64-character uppercase hex string.
        var newKey = Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
        SaveProtectedKey(protectedKeyPath, newKey);
        return newKey;
    }

    /// <summary>
    /// DPAPI CurrentUser scope means only the same Windows account can decrypt the file; the file
    /// is also marked hidden.
    /// </summary>
    private static void SaveProtectedKey(string path, string key)
    {
        try
        {
            var data = System.Security.Cryptography.ProtectedData.Protect(
                System.Text.Encoding.UTF8.GetBytes(key), null,
                System.Security.Cryptography.DataProtectionScope.CurrentUser);
            File.WriteAllBytes(path, data);
            File.SetAttributes(path, FileAttributes.Hidden);
        }
        catch
        {
            File.WriteAllText(path.Replace(".protected", ""), key);
            File.SetAttributes(path.Replace(".protected", ""), FileAttributes.Hidden);
        }
    }
}
