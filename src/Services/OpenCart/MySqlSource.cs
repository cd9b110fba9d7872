using System.Collections;
using System.Text;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MySqlConnector;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.OpenCart;

/// <summary>
/// Read access to an OpenCart MySQL/MariaDB database, directly.
/// </summary>
/// <remarks>
/// Used when the source server exposes MySQL over the network. The reads themselves are
/// planned in <see cref="OpenCartSourceBase"/>, so the import a store gets does not
/// depend on which route the connection takes.
/// </remarks>
public class MySqlSource : OpenCartSourceBase
{
    #region Fields

    private static readonly HashSet<int> UnknownSchemaErrors = new() { 1054, 1146 };

    private readonly string _connectionString;
    private bool _charsetSet;

    #endregion

    #region Constructor

    /// <summary>
    /// Opens neither connection nor transaction: a source is read-only from first query to last.
    /// </summary>
    public MySqlSource(OpenCartMigrationSettings settings, Logger.ZENDATRALogger zendatraLogger)
    {
        Init(settings, zendatraLogger);
        _connectionString = BuildConnectionString(settings);
    }

    #endregion

    #region Connection

    /// <summary>
    /// Builds the connection string from the migration settings.
    /// </summary>
    /// <remarks>
    /// The connection and command time-outs are clamped to sane ranges. Pooling is what
    /// makes reading thousands of rows over a network affordable.
    /// </remarks>
    public static string BuildConnectionString(OpenCartMigrationSettings settings)
    {
        var builder = new MySqlConnectionStringBuilder
        {
            Server = settings.DbHost?.Trim(),
            Port = (uint)(settings.DbPort is > 0 and <= 65535 ? settings.DbPort : OpenCartMigrationDefaults.DefaultPort),
            UserID = settings.DbUser?.Trim(),
            Password = settings.DbPassword ?? string.Empty,
            Database = settings.DbName?.Trim(),
            SslMode = settings.DbSslMode switch
            {
                DbSslMode.None => MySqlSslMode.None,
                DbSslMode.Required => MySqlSslMode.Required,
                DbSslMode.VerifyCA => MySqlSslMode.VerifyCA,
                DbSslMode.VerifyFull => MySqlSslMode.VerifyFull,
                _ => MySqlSslMode.Preferred
            },

            CharacterSet = string.IsNullOrWhiteSpace(settings.DbCharset) ? "utf8mb4" : settings.DbCharset.Trim(),

            ConnectionTimeout = (uint)Math.Clamp(settings.DbConnectionTimeoutSeconds, 5, 120),
            DefaultCommandTimeout = (uint)Math.Clamp(settings.DbCommandTimeoutSeconds, 10, 3600),

            Pooling = true,
            ConvertZeroDateTime = true,
            AllowZeroDateTime = false,
            TreatTinyAsBoolean = false,
            AllowUserVariables = false,
            UseCompression = false
        };

        return builder.ConnectionString;
    }

    /// <summary>
    /// Opens a connection and switches the session to utf8mb4, unless the server has refused that before.
    /// </summary>
    /// <remarks>
    /// Once the server refuses the statement, later connections no longer send it and keep
    /// the character set they negotiated.
    /// </remarks>
    protected async Task<MySqlConnector.MySqlConnection> OpenAsync(CancellationToken cancellationToken)
    {
        var connection = new MySqlConnector.MySqlConnection(_connectionString);

        try
        {
            await connection.OpenAsync(cancellationToken);

            if (!_charsetSet)
            {
                try
                {
                    await using var command = new MySqlCommand("SET NAMES utf8mb4", connection);
                    await command.ExecuteNonQueryAsync(cancellationToken);
                }
                catch (MySqlException exception)
                {
                    _charsetSet = true;
                    await DebugAsync($"SET NAMES utf8mb4 refused ({exception.Message}); the connection keeps the character set it negotiated.");
                }
            }

            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    #endregion

    #region Errors

    /// <summary>
    /// Translates the engine's errors into statements about the source store, the
    /// transport, and what the operator can still do about them.
    /// </summary>
    /// <remarks>
    /// The unknown-column and unknown-table cases get a sentence of their own: they usually
    /// mean the store is an older OpenCart release.
    /// </remarks>
    protected static OpenCartSourceException Wrap(MySqlException exception, string? sql)
    {
        var transient = exception.IsTransient || OpenCartMigrationDefaults.TransientMySqlErrors.Contains(exception.Number);

        string summary;

        if (UnknownSchemaErrors.Contains(exception.Number))
        {
            summary = $"MySQL error {exception.Number}: {exception.Message}. "
                + "This usually means the store is an older OpenCart release than the one this import expects.";
        }
        else
        {
            summary = exception.Number switch
            {
                1045 or 1044 => $"MySQL error {exception.Number}: {exception.Message}. "
                    + "The source database refused the supplied credentials; check 'DbUser', 'DbPassword' and 'DbName'.",

                1042 or 2002 or 2003 => $"MySQL error {exception.Number}: {exception.Message}. "
                    + "The source database host could not be reached; check 'DbHost', 'DbPort' and firewall rules.",

                _ => $"MySQL error {exception.Number}: {exception.Message}"
            };
        }

        return new OpenCartSourceException(summary, exception, sql, transient, exception.Number);
    }

    #endregion

    #region Query

    /// <summary>
    /// Spells out list parameters so that each element gets a placeholder of its own.
    /// </summary>
    /// <remarks>
    /// List parameters have to be spelled out before they reach the database, because a
    /// prepared statement has no way to bind a sequence to one placeholder. Each element
    /// therefore gets a parameter of its own and the statement names all of them, which
    /// is what <c>IN (@ids)</c> callers here ask for.
    /// </remarks>
    protected static (string Sql, IList<(string Name, object Value)> Values) Expand(
        string sql,
        IReadOnlyDictionary<string, object?> parameters)
    {
        var values = new List<(string, object)>();

        foreach (var (name, value) in parameters)
        {
            if (!IsList(value))
            {
                values.Add((name, value ?? DBNull.Value));

                continue;
            }

            var items = ((IEnumerable)value!).Cast<object>().ToList();
            var placeholders = new StringBuilder();

            for (var index = 0; index < items.Count; index++)
            {
                placeholders.Append(index == 0 ? string.Empty : ",").Append('@').Append(name).Append(index);
                values.Add(($"{name}{index}", items[index] ?? DBNull.Value));
            }

            var replacement = items.Count == 0 ? "NULL" : placeholders.ToString();

            sql = System.Text.RegularExpressions.Regex.Replace(
                sql,
                @"@" + System.Text.RegularExpressions.Regex.Escape(name) + @"\b",
                _ => replacement);
        }

        return (sql, values);
    }

    /// <inheritdoc />
    protected override async Task<IList<OpenCartRow>> ExecuteAsync(
        string sql,
        IReadOnlyDictionary<string, object?> parameters,
        CancellationToken cancellationToken)
    {
        var (text, values) = Expand(sql, parameters);

        try
        {
            await using var connection = await OpenAsync(cancellationToken);
            await using var command = new MySqlCommand(text, connection);

            foreach (var (name, value) in values)
            {
                command.Parameters.AddWithValue("@" + name, value);
            }

            var rows = new List<OpenCartRow>();

            await using var reader = await command.ExecuteReaderAsync(cancellationToken);

            var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();

            while (await reader.ReadAsync(cancellationToken))
            {
                var row = new OpenCartRow { FirstColumn = names.FirstOrDefault() };

                for (var index = 0; index < names.Length; index++)
                {
                    row[names[index]] = await reader.IsDBNullAsync(index, cancellationToken)
                        ? null
                        : reader.GetValue(index) switch
                        {
                            byte[] bytes => Encoding.UTF8.GetString(bytes),
                            DateTime moment when moment == DateTime.MinValue => null,
                            DateTime moment => DateTime.SpecifyKind(moment, DateTimeKind.Unspecified),
                            var other => other
                        };
                }

                rows.Add(row);
            }

            return rows;
        }
        catch (MySqlException exception)
        {
            throw Wrap(exception, text);
        }
        catch (TimeoutException exception)
        {
            throw new OpenCartSourceException(
                $"The source database did not answer within the configured timeout. "
                + $"Raise 'DbCommandTimeoutSeconds' for large catalogues. ({exception.Message})",
                exception,
                text,
                true,
                0);
        }
    }

    #endregion

    #region Source contract

    /// <inheritdoc />
    public override SourceTransport Transport => SourceTransport.MySql;

    /// <inheritdoc />
    public override async Task<SourcePing> PingAsync(CancellationToken cancellationToken)
    {
        var version = (await QueryAsync("""SHOW VARIABLES LIKE 'version'""", null, cancellationToken)).FirstOrDefault()
            ?? new OpenCartRow();

        var server = version.Str("Value") ?? string.Empty;

        return new SourcePing(
            server,
            server.Contains("mariadb", StringComparison.OrdinalIgnoreCase),
            null,
            null,
            _settings.DbName?.Trim(),
            null,
            null,
            null,
            0,
            null,
            null);
    }

    #endregion
}
