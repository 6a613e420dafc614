namespace Dravavik.Configuration.Contracts;

/// <summary>
/// Configuration API client, implemented by ConfigApiService.
/// </summary>
public interface IConfigApiService
{
    void ClearResources();
}
