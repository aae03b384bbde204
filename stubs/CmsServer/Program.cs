// Stand-in for the app's content server: command-line entry point (dotnet run --project stubs/CmsServer -- <port> [stateDir] [dataDir]).
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace CmsServer
{
    public static class Program
    {
        /// <summary>
        /// Serves on 127.0.0.1:&lt;port&gt; until stdin closes, Ctrl+C or SIGTERM. With
        /// CMS_IGNORE_STDIN=1 a closed stdin (e.g. a background job with &lt;/dev/null) is ignored.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 8080;
            if (args.Length > 0 && !int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: CmsServer <port> [stateDir] [dataDir]");
                return 2;
            }
            string stateDir = args.Length > 1 ? args[1] : null;
            string dataDir = args.Length > 2 ? args[2] : Environment.GetEnvironmentVariable("CMS_DATA_DIR");

            var server = new CmsServer(port, dataDir, stateDir) { Verbose = Environment.GetEnvironmentVariable("CMS_QUIET") != "1" };
            server.Start();
            Console.Error.WriteLine("CmsServer data: {0}", server.DataDir);
            Console.Error.WriteLine("CmsServer state: {0}", server.StateDir);
            Console.WriteLine("CmsServer listening on http://127.0.0.1:{0}/", server.Port);

            var done = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, ctx => { ctx.Cancel = true; done.Set(); }))
            {
                if (Environment.GetEnvironmentVariable("CMS_IGNORE_STDIN") != "1")
                {
                    var reader = new Thread(() =>
                    {
                        try
                        {
                            while (Console.In.ReadLine() != null) { }
                        }
                        catch (Exception) { }
                        done.Set();
                    }) { IsBackground = true, Name = "CmsServer-stdin" };
                    reader.Start();
                }
                done.Wait();
            }
            server.Stop();
            return 0;
        }
    }
}
