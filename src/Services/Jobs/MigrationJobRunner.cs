using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Domain;
using MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Logger;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core.Caching;
using Nop.Core.Domain.Stores;
using Nop.Services.Logging;
using Nop.Services.ScheduleTasks;
using Nop.Services.Stores;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.OpenCartMigrationToolkit.Services.Jobs
{
    /// <summary>
    /// Starts a migration run on a background thread without blocking the browser request.
    /// </summary>
    public class MigrationJobRunner
    {
        /// <summary>
        /// Serializes start requests so two runs are not started at once.
        /// </summary>
        private static readonly SemaphoreSlim _mutex = new(1, 1);
        /// <summary>
        /// ID of the migration run currently executing on this machine, or 0 when idle.
        /// </summary>
        private static volatile int _currentRunId;
        /// <summary>
        /// Remaining service dependencies.
        /// </summary>
        protected readonly IHostApplicationLifetime _applicationLifetime;
        protected readonly ILocker _locker;
        protected readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public MigrationJobRunner(
            IHostApplicationLifetime applicationLifetime,
            ILocker locker,
            IServiceScopeFactory serviceScopeFactory)
        {
            _applicationLifetime = applicationLifetime;
            _locker = locker;
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Builds the minimal HTTP context that nopCommerce's services need once the engine
        /// runs outside a request.
        /// </summary>
        /// <param name="requestServices">The scoped service provider of the job.</param>
        /// <param name="storeUrl">Base URL of the store, used to fill the scheme, host and path base.</param>
        protected static HttpContext BuildSyntheticHttpContext(IServiceProvider requestServices, string storeUrl)
        {
            var scheme = Uri.UriSchemeHttp;
            var host = string.Empty;
            var pathBase = string.Empty;

            if (!string.IsNullOrWhiteSpace(storeUrl) && Uri.TryCreate(storeUrl.Trim(), UriKind.Absolute, out var uri))
            {
                scheme = uri.Scheme;
                host = uri.Authority;
                pathBase = uri.AbsolutePath.TrimEnd('/');
            }

            var httpContext = new DefaultHttpContext { RequestServices = requestServices };
            httpContext.Request.Scheme = scheme;
            if (!string.IsNullOrEmpty(host))
                httpContext.Request.Host = new HostString(host);
            httpContext.Request.PathBase = string.IsNullOrEmpty(pathBase) ? PathString.Empty : new PathString(pathBase);
            httpContext.Request.Path = new PathString("/" + NopTaskDefaults.ScheduleTaskPath);
            httpContext.Request.Method = HttpMethods.Post;

            return httpContext;
        }

        /// <summary>
        /// Runs the claimed run on a detached background thread inside its own DI scope.
        /// </summary>
        /// <param name="runId">The migration run ID.</param>
        /// <param name="started">Completed once the lock is held or the run could not start.</param>
        /// <param name="culture">Culture captured on the calling thread.</param>
        protected async Task RunDetachedAsync(int runId, TaskCompletionSource<bool> started, CultureInfo culture)
        {
            ZENDATRALogger logger = new (true);
            CancellationTokenRegistration stoppingRegistration = default;
            try
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
                await using var scope = _serviceScopeFactory.CreateAsyncScope();
                var serviceProvider = scope.ServiceProvider;

                var runService = serviceProvider.GetRequiredService<MigrationRunService>();
                var run = await runService.GetRunByIdAsync(runId);
                if (run == null)
                {
                    started.TrySetResult(false);
                    return;
                }

                // Services that resolve the working store from IHttpContextAccessor.HttpContext
                // get a synthetic context built from the run's store URL.
                var storeService = serviceProvider.GetRequiredService<IStoreService>();
                var store = await storeService.GetStoreByIdAsync(run.StoreId);
                var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
                var actionContextAccessor = serviceProvider.GetService<IActionContextAccessor>();

                var httpContext = BuildSyntheticHttpContext(serviceProvider, store?.Url);
                httpContextAccessor.HttpContext = httpContext;
                if (actionContextAccessor != null)
                    actionContextAccessor.ActionContext = new ActionContext(httpContext, new(), new());

                try
                {
                    var engine = serviceProvider.GetRequiredService<MigrationEngine>();

                    using var cancellationTokenSource = new CancellationTokenSource();
                    stoppingRegistration = _applicationLifetime.ApplicationStopping.Register(() =>
                    {
                        try
                        {
                            cancellationTokenSource.Cancel();
                        }
                        catch (ObjectDisposedException)
                        {
                            // The source is already disposed; there is nothing left to cancel.
                        }
                    });

                    var lockTaken = false;
                    await _locker.RunWithHeartbeatAsync(
                        OpenCartMigrationDefaults.RunLockKey,
                        OpenCartMigrationDefaults.RunLockExpiration,
                        OpenCartMigrationDefaults.HeartbeatInterval,
                        async cancellationToken =>
                        {
                            lockTaken = true;
                            _currentRunId = runId;
                            started.TrySetResult(true);
                            await engine.RunAsync(runId, cancellationToken);
                        },
                        cancellationTokenSource);

                    if (!lockTaken)
                        started.TrySetResult(false);
                }
                finally
                {
                    // Only clear the current run ID when it still belongs to this run.
                    if (_currentRunId == runId)
                        _currentRunId = 0;

                    if (actionContextAccessor != null)
                        actionContextAccessor.ActionContext = null;
                    httpContextAccessor.HttpContext = null;
                }
            }
            catch (Exception ex)
            {
                started.TrySetResult(false);
                var error = $"{OpenCartMigrationDefaults.SystemName} run {runId} failed: {ex.Message}";

                try
                {
                    using var logScope = _serviceScopeFactory.CreateScope();
                    await logScope.ServiceProvider.GetRequiredService<ILogger>().ErrorAsync(error, ex);
                }
                catch
                {
                    // The file logger below still records the failure.
                }

                await logger.LogMessageAsync($"{error}{Environment.NewLine}{ex}");
            }
            finally
            {
                stoppingRegistration.Dispose();
            }
        }

        /// <summary>
        /// Returns true when another live run of this plugin is executing on another web farm node,
        /// so a second run is not started while one owns the data.
        /// </summary>
        /// <param name="runId">The run being started, excluded from the check.</param>
        protected virtual async Task<bool> IsRunningElsewhereAsync(int runId)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var serviceProvider = scope.ServiceProvider;

            var runService = serviceProvider.GetRequiredService<MigrationRunService>();
            var settings = await serviceProvider.GetRequiredService<MigrationSettingsService>().LoadAsync();
            var staleAfter = TimeSpan.FromMinutes(Math.Clamp(settings.StaleAfterMinutes, 1, 60));

            var runs = await runService.GetRunsByStatusAsync(MigrationRunStatus.Running);

            return runs.Any(run => run.Id != runId
                && !string.IsNullOrEmpty(run.MachineName)
                && !string.Equals(run.MachineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                && !MigrationRunService.IsStale(run, staleAfter));
        }

        /// <summary>
        /// Tries to start a run in the background.
        /// </summary>
        /// <param name="runId">The migration run ID.</param>
        /// <returns>True when the job was started this call; false when another run is already executing.</returns>
        public virtual async Task<bool> TryStartAsync(int runId)
        {
            await _mutex.WaitAsync();
            try
            {
                if (await _locker.IsTaskRunningAsync(OpenCartMigrationDefaults.RunLockKey))
                    return false;

                if (await IsRunningElsewhereAsync(runId))
                    return false;

                var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var culture = CultureInfo.CurrentCulture;

                // Suppress execution-context flow so the synthetic context set inside
                // RunDetachedAsync stays with the background run and does not leak into
                // the calling request's context.
                //
                // Fire and forget on purpose: awaiting the returned task would hang the browser
                // request for the whole migration.
                var suppressAmbientFlow = !ExecutionContext.IsFlowSuppressed();
                var flowControl = suppressAmbientFlow ? ExecutionContext.SuppressFlow() : default;

                try
                {
                    Task.Run(() => RunDetachedAsync(runId, started, culture));
                }
                finally
                {
                    if (suppressAmbientFlow)
                        flowControl.Undo();
                }

                // Wait only until the run acquires the lock or reports that it could not, with a
                // hard ceiling so a hung start-up can never pin the browser request.
                var completed = await Task.WhenAny(started.Task, Task.Delay(OpenCartMigrationDefaults.StartWait));
                return completed != started.Task || started.Task.Result;
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// Returns true when some run currently holds this plugin's execution lock, on this
        /// machine or (with a multi-node cache) any machine in the web farm.
        /// </summary>
        public virtual async Task<bool> IsRunningAsync()
        {
            return await _locker.IsTaskRunningAsync(OpenCartMigrationDefaults.RunLockKey);
        }

        /// <summary>
        /// ID of the migration run currently executing on this machine, or 0 when idle. Use
        /// <see cref="IsExecutingAsync"/> to also answer for runs executing on another node.
        /// </summary>
        public virtual int CurrentRunId => _currentRunId;

        /// <summary>
        /// Returns true when the given run is executing right now.
        /// </summary>
        /// <param name="run">The run to check (may be null).</param>
        /// <param name="staleAfter">How long a run must go without a heartbeat before it is no longer trusted.</param>
        public virtual async Task<bool> IsExecutingAsync(MigrationRun run, TimeSpan staleAfter)
        {
            if (run == null)
                return false;

            if (_currentRunId == run.Id)
                return true;

            // A run another machine is executing also holds the global lock; its heartbeat keeps
            // the row fresh, so the two together are enough to treat it as live in a web farm.
            if (_currentRunId == 0 && run.Status == MigrationRunStatus.Running)
                return !MigrationRunService.IsStale(run, staleAfter) && await IsRunningAsync();

            return false;
        }

        /// <summary>
        /// Signals a running migration to stop by marking its lock as cancelling.
        /// </summary>
        /// <remarks>
        /// A run that is not executing is refused.
        /// </remarks>
        public virtual async Task<bool> CancelAsync(MigrationRun run, TimeSpan staleAfter)
        {
            if (!await IsExecutingAsync(run, staleAfter))
                return false;

            await _locker.CancelTaskAsync(OpenCartMigrationDefaults.RunLockKey, OpenCartMigrationDefaults.RunLockExpiration);
            return true;
        }
    }
}
