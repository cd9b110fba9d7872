using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// The shared OpenCart source access layer: validated table prefix, prefix substitution in SQL,
/// dataset debug logging (skipped without a logger or with debug off), masking of the database
/// password and the bridge token, and retries of transient failures. Subclasses implement
/// ExecuteAsync and PingAsync and decide Transport.
/// </summary>
public abstract partial class OpenCartSourceBase : IOpenCartSource
{
    protected string _prefix = string.Empty;
    protected OpenCartMigrationSettings _settings;
    protected ZENDATRALogger _zendatraLogger;
    protected bool _showDebugInfo;

    public string Prefix => _prefix;

    /// <summary>Public store root URL (null when unknown).</summary>
    public virtual string StoreRootUrl => null;

    public abstract SourceTransport Transport { get; }

    /// <summary>Runs the prefixed statement against the source and returns its rows.</summary>
    protected abstract Task<IList<OpenCartRow>> ExecuteAsync(string sql, IReadOnlyDictionary<string, object> parameters, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the settings and logger and validates the table prefix.
    /// </summary>
    protected void Init(OpenCartMigrationSettings settings, ZENDATRALogger zendatraLogger)
    {
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _zendatraLogger = zendatraLogger;
        _showDebugInfo = settings.showDebugInfo;
        _prefix = ValidatePrefix(settings.TablePrefix);
    }

    /// <summary>Table prefix must be 0-32 word characters so it cannot inject SQL; the trimmed form is returned.</summary>
    public static string ValidatePrefix(string prefix)
    {
        prefix = prefix?.Trim() ?? string.Empty;
        if (!PrefixPattern().IsMatch(prefix))
        {
            throw new OpenCartSourceException("The table prefix may contain only letters, digits and underscores (up to 32 characters).");
        }

        return prefix;
    }

    [GeneratedRegex("^[A-Za-z0-9_]{0,32}$")]
    private static partial Regex PrefixPattern();

    protected string ApplyPrefix(string sql) => (sql ?? string.Empty).Replace("#__", _prefix, StringComparison.Ordinal)
        .Replace("{p}", _prefix, StringComparison.Ordinal).Replace("{prefix}", _prefix, StringComparison.Ordinal);

    protected static bool IsList(object value) => value is IEnumerable and not string and not byte[];

    protected async Task DebugAsync(string message)
    {
        if (_showDebugInfo && _zendatraLogger != null)
        {
            await _zendatraLogger.LogMessageAsync(Mask(message));
        }
    }

    /// <summary>Replace credential and bridge-token values with asterisks.</summary>
    protected string Mask(string text) => MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Helpers.TextHelper.Mask(text, _settings?.DbPassword, _settings?.BridgeToken);

    /// <summary>New exception with a masked message (keeping statement, transient flag and error number), or the original when nothing to mask.</summary>
    protected OpenCartSourceException MaskException(OpenCartSourceException exception)
    {
        var original = exception.ToString();
        var masked = Mask(original);
        if (string.Equals(masked, original, StringComparison.Ordinal))
        {
            return exception;
        }

        return new OpenCartSourceException(Mask(exception.Message), null, exception.Sql, exception.IsTransient, exception.ErrorNumber);
    }

    /// <summary>Compact parameter rendering for debug logs: ' | '-joined @key=value pairs, lists as [first 20], dates as yyyy-MM-dd HH:mm:ss.</summary>
    protected static string DescribeParameters(IReadOnlyDictionary<string, object> parameters)
    {
        if (parameters == null || parameters.Count == 0)
        {
            return string.Empty;
        }

        var builder = new StringBuilder();
        foreach (var (key, value) in parameters)
        {
            builder.Append(builder.Length == 0 ? string.Empty : " | ").Append('@').Append(key).Append('=');
            if (IsList(value))
            {
                var items = ((IEnumerable)value).Cast<object>().ToList();
                builder.Append('[').Append(string.Join(", ", items.Take(20).Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)))).Append(items.Count > 20 ? $" ... ({items.Count} total)" : string.Empty).Append(']');
            }
            else
            {
                builder.Append(value is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        return builder.ToString();
    }

    /// <summary>Typed cell read: string, int, long, decimal, double, bool and DateTime through the row accessors; missing column -> default; other types -> raw value.</summary>
    protected static T ConvertValue<T>(OpenCartRow row, string column)
    {
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (row.Raw(column) == null)
        {
            return default;
        }

        object converted = Type.GetTypeCode(type) switch
        {
            TypeCode.String => row.Str(column),
            TypeCode.Int32 => row.Int(column),
            TypeCode.Int64 => row.Long(column),
            TypeCode.Decimal => row.Dec(column),
            TypeCode.Double => (double)row.Dec(column),
            TypeCode.Boolean => row.Bool(column),
            TypeCode.DateTime => row.Date(column),
            _ => row.Raw(column)
        };

        return converted != null ? (T)converted : default;
    }

    /// <summary>
    /// Substitute the prefix, run the query and log it (rows, elapsed ms, SQL excerpt and
    /// parameters) when debug is on. Transient failures are retried after the configured delays;
    /// other or final failures are logged and rethrown with credentials masked.
    /// </summary>
    public virtual async Task<IList<OpenCartRow>> QueryAsync(string sql, IReadOnlyDictionary<string, object> parameters, CancellationToken cancellationToken)
    {
        var text = ApplyPrefix(sql);
        parameters ??= new Dictionary<string, object>();

        var schedule = OpenCartMigrationDefaults.SqlRetryDelaysSeconds;
        for (var attempt = 1; ; attempt++)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var watch = Stopwatch.StartNew();
            try
            {
                var rows = await ExecuteAsync(text, parameters, cancellationToken);

                if (_showDebugInfo)
                {
                    await DebugAsync($"{Transport} SQL {rows.Count} rows in {watch.ElapsedMilliseconds} ms: {TextHelper.Truncate(text, 4000)} | {DescribeParameters(parameters)}");
                }

                return rows;
            }
            catch (OpenCartSourceException exception) when (exception.IsTransient && attempt <= OpenCartMigrationDefaults.SqlRetryAttempts && !cancellationToken.IsCancellationRequested)
            {
                var delay = schedule[Math.Min(attempt - 1, schedule.Length - 1)];
                await DebugAsync($"{Transport} transient SQL failure on attempt {attempt}, retrying in {delay} s: {exception.Message}");
                await Task.Delay(TimeSpan.FromSeconds(delay), cancellationToken);
            }
            catch (OpenCartSourceException exception)
            {
                await DebugAsync($"{Transport} SQL failure: {exception.Message}{Environment.NewLine}{TextHelper.Truncate(text, 4000)} | {DescribeParameters(parameters)}");
                // Mask credentials and the bridge token in the exception message.
                var masked = MaskException(exception);
                if (ReferenceEquals(masked, exception))
                {
                    throw;
                }

                throw masked;
            }
        }
    }

    public virtual async Task<T> ScalarAsync<T>(string sql, IReadOnlyDictionary<string, object> parameters, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync(sql, parameters, cancellationToken);
        if (rows.FirstOrDefault() is not { } row || string.IsNullOrEmpty(row.FirstColumn))
        {
            return default;
        }

        return ConvertValue<T>(row, row.FirstColumn);
    }

    public virtual Task<(byte[] Bytes, string ContentType, string Error)> GetFileAsync(SourceFileArea area, string relativePath, long maxBytes, bool probe, CancellationToken cancellationToken)
    {
        return Task.FromResult<(byte[], string, string)>((null, null, "File access is not available for this source."));
    }

    public virtual Task<(bool Exists, long? FileSize, string Error)> ProbeFileAsync(SourceFileArea area, string relativePath, CancellationToken cancellationToken)
    {
        return Task.FromResult<(bool, long?, string)>((false, null, "File access is not available for this source."));
    }

    public abstract Task<SourcePing> PingAsync(CancellationToken cancellationToken);

    public virtual ValueTask DisposeAsync()
    {
        GC.SuppressFinalize(this);
        return ValueTask.CompletedTask;
    }

    public virtual void Dispose() => GC.SuppressFinalize(this);
}
