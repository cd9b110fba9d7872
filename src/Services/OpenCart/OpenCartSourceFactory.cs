using System;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using Microsoft.Extensions.DependencyInjection;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Creates an IOpenCartSource from current settings. Transport MySql needs a non-empty
/// host/database/user and transport Bridge a non-empty url/token, else creation is rejected.
/// </summary>
public class OpenCartSourceFactory
{
    protected readonly ZENDATRALogger _zendatraLogger;
    protected readonly IServiceProvider _serviceProvider;

    public OpenCartSourceFactory(ZENDATRALogger zendatraLogger, IServiceProvider serviceProvider)
    {
        _zendatraLogger = zendatraLogger;
        _serviceProvider = serviceProvider;
    }

    /// <summary>True when the active transport has the credentials needed to connect.</summary>
    public static bool HasCredentials(OpenCartMigrationSettings settings)
    {
        if (settings == null)
        {
            return false;
        }

        return settings.Transport == SourceTransport.Bridge
            ? !string.IsNullOrWhiteSpace(settings.BridgeUrl) && !string.IsNullOrWhiteSpace(settings.BridgeToken)
            : !string.IsNullOrWhiteSpace(settings.DbHost) && !string.IsNullOrWhiteSpace(settings.DbName) && !string.IsNullOrWhiteSpace(settings.DbUser);
    }

    /// <summary>Transport factory with the credential rejection (no server access).</summary>
    public virtual Task<IOpenCartSource> CreateAsync(OpenCartMigrationSettings settings)
    {
        if (!HasCredentials(settings))
        {
            throw new OpenCartSourceException(settings?.Transport == SourceTransport.Bridge ? "The bridge URL and token are required." : "The database host, name and user are required.");
        }

        IOpenCartSource source = settings.Transport == SourceTransport.Bridge
            ? _serviceProvider.GetRequiredService<BridgeSource>().Configure(settings)
            : new MySqlSource(settings, _zendatraLogger);
        return Task.FromResult(source);
    }
}
