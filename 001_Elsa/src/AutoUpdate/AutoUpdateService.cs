/*
 * Checks for updates through an online client on the thread pool and turns the response into a
 * PendingUpdate, or into null when nothing usable comes back. CheckForUpdateAsync starts the check
 * and stores the running task for Dispose. It runs the check inside the exception catcher and
 * passes the result or exception out through a TaskCompletionSource, so callers still receive it.
 * Dispose cancels the shared token and disposes the stored task only if it has already completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elsa.AutoUpdate.Client;
using Elsa.Lib;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.AutoUpdate
{
   public class AutoUpdateService : IDisposable
   {
      private readonly ExceptionCatcher _exceptionCatcher;
      private readonly IAutoUpdateClient _onlineUpdateClient;
      /// <summary>
      /// Holds the most recent check task. Each call overwrites it, so Dispose only sees the latest
      /// one.
      /// </summary>
      private IDisposable _updateDownload;
      private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

      public AutoUpdateService(ExceptionCatcher exceptionCatcher, IAutoUpdateClient onlineUpdateClient)
      {
         _onlineUpdateClient = onlineUpdateClient;
         _exceptionCatcher = exceptionCatcher;
      }

      private ILogger Logger => ElsaLogger.Instance.CreateLogger<AutoUpdateService>();

      public void Dispose()
      {
         // Cancelling only stops a check that has not started yet, because the token goes to
         // Task.Run and not to the client.
         _cancellation.Cancel();
         var download = _updateDownload;
         // Disposing a Task that has not completed throws, so a running task is left alone.
         if (download is Task task && !task.IsCompleted)
         {
            return;
         }
         download?.Dispose();
      }

      public async Task<PendingUpdate> CheckForUpdateAsync(string token, UpdateCategory category, string version)
      {
         // The completion source carries the result out of the catcher's delegate and rethrows any
         // stored exception to the caller at the final await.
         var tcs = new TaskCompletionSource<PendingUpdate>();
         
         await _exceptionCatcher.RunAsync(nameof(CheckForUpdateAsync), async () =>
         {
            try
            {
               var updateDownload = Task.Run(() => CheckForUpdateImpl(token, category, version), _cancellation.Token);
               _updateDownload = updateDownload;
               PendingUpdate result = await updateDownload;
               tcs.SetResult(result);
            }
            catch (Exception e)
            {
               // Because the exception is stored here, the delegate finishes normally from the
               // catcher's point of view, and the failure reaches the caller instead.
               tcs.SetException(e);
            }
         }, false, false);

         return await tcs.Task;
      }

      private async Task<PendingUpdate> CheckForUpdateImpl(string authToken, UpdateCategory category, string version)
      {
         Logger?.LogInformation("Checking for update with category {Category} and version {Version}", category,
            version ?? "management-plane");
         var response = await _onlineUpdateClient.FetchUpdate(authToken, category, version);
         
         // A null response and a response with no version both return null, so callers treat null
         // as "no update".
         if (response == null)
         {
            Logger?.LogInformation("No update found");
            return null;
         }
         
         if (response.NewVersion == null)
         {
            Logger?.LogWarning("Update response had no version, ignoring");
            return null;
         }
         
         Logger?.LogInformation("Update found with version {Version} and path {Path}", response.NewVersion, response.ZipPath);
         return new PendingUpdate(response.ZipPath, response.NewVersion);
      }
   }
}
