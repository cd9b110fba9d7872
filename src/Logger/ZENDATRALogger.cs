using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;

public class ZENDATRALogger
{
    private const long MaxFileSize = 10485760L; // 10 MiB
    private readonly bool _showDebugInfo;

    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    public async Task LogMessageAsync(string message)
    {
        try
        {
            if (!_showDebugInfo)
                return;

            message = string.Format("{0} - {1}{2}", DateTime.Now.ToString("HH:mm:ss:ffff"), Environment.NewLine, message);

            await WriteLockSlim.WaitAsync();
            try
            {
                var logFile = new FileInfo(ResolveLogFilePath());
                Directory.CreateDirectory(logFile.DirectoryName!);
                if (logFile.Exists && logFile.Length > MaxFileSize)
                {
                    File.Move(logFile.FullName, GetBackupLogFilePath(), true);
                }

                using var fs = new FileStream(
                    logFile.FullName,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite | FileShare.Delete);
                using var sw = new StreamWriter(fs);
                await sw.WriteLineAsync(message);
            }
            finally
            {
                WriteLockSlim.Release();
            }
        }
        catch
        {
            // Logging must not break the migration
        }
    }

    public async Task<string> ClearLogFileAsync()
    {
        await WriteLockSlim.WaitAsync();
        try
        {
            foreach (var file in new[] { ResolveLogFilePath(), GetBackupLogFilePath() })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }

            return string.Empty;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
        finally
        {
            WriteLockSlim.Release();
        }
    }

    public string GetFileName() => Path.GetFileName(ResolveLogFilePath());

    public string GetLogFilePath() => ResolveLogFilePath();

    public async Task<(byte[]? Data, string Error)> ReadAllBytesAsync()
    {
        await WriteLockSlim.WaitAsync();
        try
        {
            var logFile = ResolveLogFilePath();
            if (!File.Exists(logFile))
                return (null, string.Empty);

            using var fs = new FileStream(
                logFile,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite | FileShare.Delete);
            using var ms = new MemoryStream();
            await fs.CopyToAsync(ms);
            return (ms.ToArray(), string.Empty);
        }
        catch (Exception ex)
        {
            return (null, ex.Message);
        }
        finally
        {
            WriteLockSlim.Release();
        }
    }

    private static string ResolveLogFilePath()
    {
        if (LogFilePath is null)
        {
            var systemName = PluginLog.SystemName
                .Replace(OpenCartMigrationDefaults.PluginSystemName + ".", string.Empty);
            if (systemName.Length == 0)
                systemName = "OpenCartMigration";

            var fileProvider = (EngineContext.Current.Resolve<INopFileProvider>())!;
            LogFilePath = fileProvider.MapPath($@"\Plugins\{systemName}\log\current.txt");
        }

        return LogFilePath;
    }

    private static string GetBackupLogFilePath() => Path.ChangeExtension(ResolveLogFilePath(), ".backup");

    private static readonly SemaphoreSlim WriteLockSlim = new(1, 1);
    private static string? LogFilePath;
}
