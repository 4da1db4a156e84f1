using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace DalleTec.TheMatrix.Security.Tests
{
    // Starts the SQL Server stand-in (stubs/SqlServer, built with the solution) on the port of App.config,
    // loaded with the database scripts and the tests' rows, and stops it after.
    public class StandIn : IDisposable
    {
        const int Port = 14331;
        readonly Process process;

        public StandIn()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = Path.GetFileName(Path.GetDirectoryName(output));
            string root = output;
            // Climbs to the first ancestor holding a stubs folder, which anchors every path below.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root);
            string database = Path.Combine(root, "src", "Source", "DalleTec.TheMatrix.Core", "DalleTec.TheMatrix.SecurityLifeRedGreen", "Database");
            string[] arguments =
            {
                Path.Combine(root, "stubs", "SqlServer", "bin", configuration, "net10.0", "SqlServer.dll"),
                Port.ToString(),
                Path.Combine(database, "TheMatrix.sql"),
                Path.Combine(database, "IMail.sql"),
                Path.Combine(root, "tests", "DalleTec.TheMatrix.SecurityLifeRedGreen.Tests", "data.sql")
            };
            process = Process.Start(new ProcessStartInfo("dotnet", "\"" + string.Join("\" \"", arguments) + "\"") { UseShellExecute = false });
            for (int i = 0; ; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException) when (i < 100 && !process.HasExited)
                {
                    Thread.Sleep(300);
                }
            }
        }

        public void Dispose()
        {
            // Killing the process discards its in-memory database, so the next run starts again
            // from the scripts.
            process.Kill();
        }
    }
}
