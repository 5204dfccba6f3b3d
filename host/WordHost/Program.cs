using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Elsa.Logging;
using Elsa.Servers;
using WinForms = System.Windows.Forms;

namespace WordHost
{
    /// <summary>
    /// <c>WordHost &lt;document&gt; [callback[:controlId][=true|false] ...]</c>: opens the document in the Word
    /// stand-in, starts the server stand-in where the add-in's settings point, starts the add-in, loads
    /// its ribbon, calls the named ribbon callbacks, lets the windows they open settle, shuts the add-in
    /// down and prints the add-in's log lines of the run.
    /// Exit code: 0 when all went through, 1 when a callback failed or an exception went unhandled,
    /// 2 for a wrong command line, 3 when Elsa.dll holds no add-in class.
    /// </summary>
    public static class Program
    {
        private static readonly TimeSpan Minimum = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan Maximum = TimeSpan.FromSeconds(20);

        private static int _unhandled;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args[0] == "-h" || args[0] == "--help")
            {
                Console.Error.WriteLine("usage: WordHost <document> [callback[:controlId][=true|false] ...]");
                Console.Error.WriteLine("  e.g. WordHost sample.docx GetAddinStatusLabel OnCheckBoxAddinStatusAction OnCheckBoxAutoUpdateAction=true");
                return 2;
            }

            RibbonCall[] calls;
            try
            {
                calls = args.Skip(1).Select(RibbonCall.Parse).ToArray();
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine("WordHost: " + e.Message);
                return 2;
            }
            if (!File.Exists(args[0]))
            {
                Console.Error.WriteLine($"WordHost: no document {args[0]}");
                return 2;
            }

            var addInType = Type.GetType(AddInHost.AddInTypeName, throwOnError: false);
            if (addInType == null)
            {
                Console.Error.WriteLine($"WordHost: the add-in type {AddInHost.AddInTypeName} is missing " +
                                        $"(not in {Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Elsa.dll")}): there is no add-in to start.");
                return 3;
            }

            WinForms.Application.SetUnhandledExceptionMode(WinForms.UnhandledExceptionMode.CatchException);
            WinForms.Application.ThreadException += (_, e) => Unhandled("on the UI thread", e.Exception);
            AppDomain.CurrentDomain.UnhandledException += (_, e) => Unhandled("", e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (_, e) => Console.WriteLine("WordHost: unobserved task exception: " + e.Exception);
            SynchronizationContext.SetSynchronizationContext(new WinForms.WindowsFormsSynchronizationContext());

            using var server = StartServer();
            var log = new LogTail(ElsaLogger.Instance.LogDirectory, ElsaLogger.Instance.LogPrefix);
            var host = new AddInHost(Console.Out);
            var failed = false;
            try
            {
                host.OpenDocument(args[0]);
                host.StartAddIn(addInType);
                host.LoadRibbon();
                host.Pump(Minimum, Quiet, Maximum);
                foreach (var call in calls)
                {
                    host.Call(call);
                    host.Pump(Minimum, Quiet, Maximum);
                }
                Console.WriteLine("Open windows:");
                Console.WriteLine(host.OpenWindows());
            }
            catch (Exception e)
            {
                failed = true;
                Console.WriteLine("WordHost: " + (e is HostException ? e.Message : e.ToString()));
            }
            finally
            {
                try
                {
                    host.Stop();
                }
                catch (Exception e)
                {
                    failed = true;
                    Console.WriteLine("WordHost: shutting down failed: " + (e is TargetInvocationException { InnerException: { } inner } ? inner : e));
                }
                Serilog.Log.CloseAndFlush();
                log.Print(Console.Out);
            }
            return failed || host.Failures > 0 || _unhandled > 0 ? 1 : 0;
        }

        /// <summary>
        /// Starts the server stand-in where the add-in's settings point (ElsaServerUrl), over a data
        /// folder in the temporary folder.
        /// </summary>
        private static StandInServer StartServer()
        {
            var port = new Uri(ConfigurationManager.AppSettings["ElsaServerUrl"]).Port;
            var server = StandInServer.Start(port, Path.Combine(Path.GetTempPath(), "ElsaWordHost", "server"));
            Console.WriteLine("Server stand-in: " + server.BaseAddress);
            return server;
        }

        private static void Unhandled(string where, object exception)
        {
            Interlocked.Increment(ref _unhandled);
            Console.WriteLine($"WordHost: unhandled exception{(where.Length > 0 ? " " + where : "")}: {exception}");
        }
    }
}
