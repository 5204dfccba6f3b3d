using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Microsoft.Extensions.Logging;

namespace Elsa.ExternalCommand
{
	public class ExternalCommandManager<I, O> : IDisposable where I : class where O : class
	{
		private readonly IExternalCommand command;
		private readonly IDeserializer<O> deserializer;
		private readonly int retryCount;
		/// <summary>
		/// Created with a count of 1, so only one RunAsync at a time uses the shared pipe, and
		/// request/reply pairs cannot interleave.
		/// </summary>
		private readonly SemaphoreSlim semaphoreSlim;
		private readonly ISerializer<I> serializer;
		/// <summary>
		/// Pipe name of the current process, replaced on every restart and used in log messages.
		/// </summary>
		private string? connectionId;

		/// <summary>
		/// Holds 0 or 1 and is only read or written through Interlocked.
		/// </summary>
		private int disposed;
		private ILogger? logger;
		private NamedPipeClientStream? pipeClient;
		private PipeStream? pipeStream;
		private Process? process;

		public ExternalCommandManager(IExternalCommand command, ISerializer<I> serializer, IDeserializer<O> deserializer, int retryCount = 3)
		{
			this.logger = ElsaLogger.Instance.CreateLogger(GetType());

			this.command = command ?? throw new ArgumentNullException(nameof(command));
			this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
			this.deserializer = deserializer ?? throw new ArgumentNullException(nameof(deserializer));
			semaphoreSlim = new SemaphoreSlim(1);
			this.retryCount = retryCount;
			// Start failures are logged, not thrown, so construction still succeeds; RunAsync then
			// finds null fields, throws inside the retry loop, and the cleanup step tries to start
			// the process again.
			try
			{
				StartExternalCommand();
			}
			catch (Exception e)
			{
				Logger?.LogError("Error during starting external command: {Message}. Callstack: {StackTrace}", e.Message, e.StackTrace);
			}
		}

		/// <summary>
		/// Creates a new logger on every access and stores it in the field.
		/// </summary>
		private ILogger? Logger => logger = ElsaLogger.Instance.CreateLogger(GetType());

		/// <summary>
		/// CompareExchange with 0 and 0 reads the flag atomically without changing it.
		/// </summary>
		private bool IsDisposed => Interlocked.CompareExchange(ref disposed, 0, 0) == 1;

		public void Dispose()
		{
			// Exchange returns the previous value, so a second call sees 1 and returns early.
			if (Interlocked.Exchange(ref disposed, 1) == 1)
				return;
			pipeClient?.Dispose();

			// Kill can throw, for example if the process has already exited; the error is ignored
			// so the rest of the disposal still runs.
			try
			{
				process?.Kill();
			}
			catch (Exception _)
			{
			}
			
			process?.Dispose();
			semaphoreSlim?.Dispose();
		}

		public async Task<O?> RunAsync(I input)
		{
			await semaphoreSlim.WaitAsync();
			try
			{
			return await DoWithRetry(async () =>
			{
				if (pipeClient == null || process == null || pipeStream == null)
				{
					logger?.LogWarning("pipeClient {PipeClient} / process {Process} / pipeStream {PipeStream} is not initialized", pipeClient != null, process != null, pipeStream != null);
					throw new InvalidOperationException("ExternalCommandManager is not initialized");
				}

				if(!pipeClient.IsConnected)
				{
					logger?.LogDebug("PipeClient with ID {ExternalCommandConnectionId} is not connected, connecting...", connectionId);
					// Waits up to 30 000 ms for the other end of the pipe to become available.
					await pipeClient.ConnectAsync(30 * 1000);
					logger?.LogDebug("PipeClient connected.");
				}

				await WriteAsync(input);

				// WaitAsync throws a TimeoutException after 30 s, which counts as a failed
				// attempt.
				return await ReadAsync().WaitAsync(TimeSpan.FromMilliseconds(30 * 1000), TimeProvider.System);
			}, () =>
			{
				try
				{
					logger?.LogWarning("External command process {ProcessId} is not responding, killing it and starting a new one", process?.Id);
					process?.Kill();
					StartExternalCommand();
				}
				catch (Exception e)
				{
					logger?.LogError(e, "Error during cleanup of external command process: {Message}", e.Message);
				}
			});
			}
			finally
			{
				semaphoreSlim.Release();
			}
		}

		/// <summary>
		/// Tries func up to retryCount times. With the default of 3, the delays are 0, 2000 and
		/// 4000 ms. If retryCount is 0 or less, no attempt runs and the exception carries no
		/// messages.
		/// </summary>
		private async Task<T?> DoWithRetry<T>(Func<Task<T?>> func, Action cleanup)
		{
			List<Exception> exceptions = new List<Exception>();
			
			for (var i = 0; i < retryCount; i++)
			{
				try
				{
					var delayMs = i == 0 ? 0 : (int)Math.Pow(2, i) * 1000;
					if (i > 0)
					{
						logger?.LogDebug("Delaying retry {Retry}/{RetryCount} with {DelayMs} ms", i, retryCount, delayMs);
					}
					await Task.Delay(delayMs);
					return await func();
				}
				catch (Exception e)
				{
					exceptions.Add(e);
					logger?.LogWarning(e, "Error during external command execution retry {Retry}/{RetrayCount} [ConnectionId: {ConnectionId}]: {Message}. Callstack: {StackTrace}", i + 1, retryCount, connectionId, e.Message, e.StackTrace);
					cleanup();
				}
			}
			
			logger?.LogError("Error while executing external command after {RetryCount} retries, [ConnectionId: {ConnectionId}]", retryCount, connectionId);

			// Joins the message of every failed attempt with newlines.
			throw new ExternalCommandException("Error during external command execution:" + string.Join("\n", exceptions.ConvertAll(e => e.Message)));
		}

		private void StartExternalCommand()
		{
			var logger = Logger;
			logger?.LogInformation("Starting external command {Name} [Disposed: {Disposed}] [Is64BitOperatingSystem: {Is64BitOperatingSystem}] [Is64BitProcess: {Is64BitProcess}]", command.GetType().Name, IsDisposed, Environment.Is64BitOperatingSystem, Environment.Is64BitProcess);

			if (IsDisposed)
			{
				logger?.LogWarning("ExternalCommandManager is disposed, not starting external command");
				return;
			}

			// A new GUID on each start keeps a restarted process off the old pipe name.
			var connectionIdTmp = string.Format("ExternalCmdConnectionId-{0}", Guid.NewGuid());
			connectionId = connectionIdTmp;
			logger?.LogInformation("Creating external command pipeClient connection with ID {ExternalCommandConnectionId}", connectionIdTmp);
			
			// The pipe client is only created here; RunAsync connects it on first use.
			var pipeClientTmp = new NamedPipeClientStream(".", connectionIdTmp, PipeDirection.InOut);
			
			process = command.RunCommand(connectionIdTmp);

			if (process == null)
			{
				logger?.LogError("Error while starting external command process");
			}
			else
			{
				logger?.LogInformation("External command process {ProcessId} has started [IsRunning: {IsRunning}]", process.Id, process.HasExited);
				if (process.HasExited)
				{
					logger?.LogError("Error while starting external command process [ExitCode: {ExitCode}]", process.ExitCode);
				}
			}

			// Assigned even when process is null, so RunAsync's null check then fails only on
			// process.
			pipeClient = pipeClientTmp;
			
			pipeStream = new PipeStream(pipeClientTmp);
			
			logger?.LogDebug("Done starting external command");

			if (process != null && process.HasExited)
			{
				logger?.LogError("Error while starting external command process [ExitCode: {ExitCode}]", process.ExitCode);
			}
			else
			{
				logger?.LogDebug("External command process is running");
			}
		}

		/// <summary>
		/// When there is no stream, nothing is written and ReadAsync returns null.
		/// </summary>
		private Task WriteAsync(I input)
		{
			return pipeStream != null ? serializer.WriteToStreamAsync(input, pipeStream) : Task.CompletedTask;
		}

		private Task<O?> ReadAsync()
		{
			return pipeStream != null ? deserializer.ReadFromStreamAsync(pipeStream) : Task.FromResult<O?>(null);
		}
	}

	/// <summary>
	/// Thrown by DoWithRetry once every attempt has failed.
	/// </summary>
	public class ExternalCommandException : Exception
	{
		public ExternalCommandException(string message) : base(message)
		{
		}

		public ExternalCommandException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
