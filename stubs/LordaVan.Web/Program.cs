// Stand-in host for the WPF shell: WPF's BlazorWebView cannot run here, so this Blazor Server app renders
// LordaVan.Dashboard.Host.DashboardRoot with the same shared service set-up the WPF app uses.
// Settings (appsettings.json, environment LordaVan__X or --LordaVan:X=...): DataDir, PickFolder, ReportsDir.
using LordaVan.Dashboard.Host;
using LordaVan.Dashboard.Services;
using LordaVan.Web;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
var settings = builder.Configuration.GetSection("LordaVan");
var dataDir = settings["DataDir"] ?? Path.Combine(Path.GetTempPath(), "LordaVan.Web");
Directory.CreateDirectory(dataDir);
var publicKeyPath = Path.Combine(AppContext.BaseDirectory, "keys", "public.xml");

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddLordaVan(dataDir, settings["DbKey"] ?? "lordavan-web",
    File.Exists(publicKeyPath) ? File.ReadAllText(publicKeyPath) : "");
builder.Services.AddSingleton<IFolderDialogService>(new SettingsFolderDialogService(
    settings["PickFolder"] ?? dataDir, settings["ReportsDir"] ?? Path.Combine(dataDir, "Reports")));

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<HostPage>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(LordaVan.Dashboard.App).Assembly);
app.Run();
