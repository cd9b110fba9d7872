// Stand-in for nopCommerce's Nop.Services.Plugins: plug-in base class and the installed-plug-in register (a Setting row per installed system name); descriptors come from the plugin.json files under Plugins/.
using System.Text.Json;
using Nop.Services.Configuration;

namespace Nop.Services.Plugins;

public interface IPlugin
{
    string GetConfigurationPageUrl();

    Task InstallAsync();

    Task UninstallAsync();

    Task UpdateAsync(string currentVersion, string targetVersion);
}

public interface IMiscPlugin : IPlugin
{
}

public abstract class BasePlugin : IPlugin
{
    public virtual string GetConfigurationPageUrl() => null;

    public virtual Task InstallAsync() => Task.CompletedTask;

    public virtual Task UninstallAsync() => Task.CompletedTask;

    public virtual Task UpdateAsync(string currentVersion, string targetVersion) => Task.CompletedTask;
}

/// <summary>A plug-in's descriptor: its plugin.json, and whether it is installed.</summary>
public class PluginDescriptor
{
    public string SystemName { get; set; }

    public string FriendlyName { get; set; }

    public string Version { get; set; }

    public string Description { get; set; }

    public bool Installed { get; set; }
}

public interface IPluginService
{
    /// <summary>The descriptor of an installed plug-in; null when it is not installed.</summary>
    Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin;

    /// <summary>The host calls this after IPlugin.InstallAsync succeeded.</summary>
    Task MarkPluginAsInstalledAsync(string systemName);

    /// <summary>The host calls this after IPlugin.UninstallAsync succeeded.</summary>
    Task MarkPluginAsUninstalledAsync(string systemName);
}

public class PluginService : IPluginService
{
    protected readonly ISettingService _settingService;

    public PluginService(ISettingService settingService)
    {
        _settingService = settingService;
    }

    protected static string GetKey(string systemName) => $"pluginservice.installed.{systemName}";

    public virtual async Task<PluginDescriptor> GetPluginDescriptorBySystemNameAsync<TPlugin>(string systemName) where TPlugin : class, IPlugin
    {
        if (string.IsNullOrEmpty(systemName) || !await _settingService.GetSettingByKeyAsync(GetKey(systemName), false))
            return null;

        var descriptor = System.IO.Directory.EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "Plugins"), "plugin.json", SearchOption.AllDirectories)
            .Select(file => JsonSerializer.Deserialize<PluginDescriptor>(File.ReadAllText(file)))
            .FirstOrDefault(item => item.SystemName == systemName) ?? new PluginDescriptor { SystemName = systemName };
        descriptor.Installed = true;

        return descriptor;
    }

    public virtual Task MarkPluginAsInstalledAsync(string systemName) => _settingService.SetSettingAsync(GetKey(systemName), true);

    public virtual Task MarkPluginAsUninstalledAsync(string systemName) => _settingService.SetSettingAsync(GetKey(systemName), false);
}
