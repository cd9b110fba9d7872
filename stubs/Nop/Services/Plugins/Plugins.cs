// Stand-in for nopCommerce's Nop.Services.Plugins: plug-in base class and the installed-plug-in register (a Setting row per installed system name).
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

public class PluginDescriptor
{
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

        return new PluginDescriptor { Installed = true };
    }

    public virtual Task MarkPluginAsInstalledAsync(string systemName) => _settingService.SetSettingAsync(GetKey(systemName), true);

    public virtual Task MarkPluginAsUninstalledAsync(string systemName) => _settingService.SetSettingAsync(GetKey(systemName), false);
}
