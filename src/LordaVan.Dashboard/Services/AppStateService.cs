namespace LordaVan.Dashboard.Services;

/// <summary>
/// Application state service for cross-component communication.
/// Used to notify dashboard/compliance when data is imported or cleared.
/// </summary>
public class AppStateService
{
    public event Action? OnDataImported;
    public event Action? OnDataCleared;
    public event Action? OnCompanyInfoChanged;

    /// <summary>
    /// Handlers run synchronously on the caller's thread. With no subscribers, each notify does
    /// nothing.
    /// </summary>
    public void NotifyDataImported() => OnDataImported?.Invoke();
    public void NotifyDataCleared() => OnDataCleared?.Invoke();
    public void NotifyCompanyInfoChanged() => OnCompanyInfoChanged?.Invoke();
}
