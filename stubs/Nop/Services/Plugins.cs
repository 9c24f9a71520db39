// Stand-in for nopCommerce (Nop.Services.Plugins): plugin contract, descriptor, registered descriptors.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Nop.Services.Plugins;

public interface IPlugin
{
    string GetConfigurationPageUrl();
    Task InstallAsync();
    Task UninstallAsync();
    Task UpdateAsync(string currentVersion, string targetVersion);
}

public abstract class BasePlugin : IPlugin
{
    public virtual PluginDescriptor PluginDescriptor { get; set; }
    public virtual string GetConfigurationPageUrl() => null;
    public virtual Task InstallAsync() => Task.CompletedTask;
    public virtual Task UninstallAsync() => Task.CompletedTask;
    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}

public class PluginDescriptor
{
    public string SystemName { get; set; }
    public string FriendlyName { get; set; }
    public string Group { get; set; }
    public string Version { get; set; }
    public IList<string> SupportedVersions { get; set; } = new List<string>();
    public string FileName { get; set; }
    public string Author { get; set; }
    public string Description { get; set; }
    public int DisplayOrder { get; set; }
    [JsonIgnore] public bool Installed { get; set; }
    [JsonIgnore] public Type PluginType { get; set; }

    /// <summary>Reads a plugin.json document</summary>
    public static PluginDescriptor FromJson(string json) =>
        JsonSerializer.Deserialize<PluginDescriptor>(json, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true
        });
}

public interface IPluginService
{
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin;
}

/// <summary>Holds the descriptors the host registers; unknown names give null</summary>
public class PluginService : IPluginService
{
    protected readonly ConcurrentDictionary<string, PluginDescriptor> _descriptors = new(StringComparer.OrdinalIgnoreCase);

    public void Register(PluginDescriptor descriptor) => _descriptors[descriptor.SystemName] = descriptor;

    public Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin
    {
        if (string.IsNullOrEmpty(systemName) || !_descriptors.TryGetValue(systemName, out var descriptor))
            return Task.FromResult<PluginDescriptor>(null);
        // Installed is never checked here, and a descriptor with no PluginType matches any
        // TPlugin; nopCommerce by default returns only installed plugins and also filters by
        // customer, store and group.
        var matches = descriptor.PluginType == null || typeof(TPlugin).IsAssignableFrom(descriptor.PluginType);
        return Task.FromResult(matches ? descriptor : null);
    }
}
