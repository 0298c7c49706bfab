using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace MTB.Tests
{
    /// <summary>
    /// Starts a server host as the README does (bin/MTBProviderConsole.exe, or bin/MTBService.exe under
    /// mono-service), in a temporary copy of bin/ and CommonAppData/, so tests may write the
    /// configuration; Stop presses Enter, or sends the service SIGTERM.
    /// </summary>
    public sealed class ServerRun : IDisposable
    {
        public static readonly string RepoRoot = FindRoot();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mtb-" + Guid.NewGuid().ToString("N"));
        public Process Process { get; private set; }
        readonly StringWriter m_Output = new StringWriter();

        public string DataDir { get { return Path.Combine(Root, "CommonAppData"); } }
        public string Output { get { lock (m_Output) return m_Output.ToString(); } }

        string m_ServiceLock;

        /// <summary>
        /// Where a service finds its data: Application.CommonAppDataPath (under this folder), since its
        /// start-up path is mono-service's own folder. Every server on the machine reads that folder (a
        /// console before its own CommonAppData/), so the servers of other runs would read the service's
        /// configuration: the service gets a copy in Root, mounted there for it alone (unshare -m).
        /// </summary>
        static readonly string ServiceData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZENLELIO");

        public ServerRun(string args = "", Action<string> prepare = null, bool service = false)
        {
            Copy(Path.Combine(RepoRoot, "bin"), Path.Combine(Root, "bin"));
            Copy(Path.Combine(RepoRoot, "CommonAppData"), DataDir);
            // the client sinks' types travel with their delegates: the server loads them from here
            File.Copy(new Uri(typeof(ServerRun).Assembly.CodeBase).LocalPath, Path.Combine(Root, "bin", "MTB.Tests.dll"), true);
            if (prepare != null)
                prepare(Root);
            // The socket of a server that did not end cleanly; one server runs at a time here, so an
            // old one is stale.
            File.Delete(Path.Combine(Path.GetTempPath(), "MTBServer_1.0.0.0"));
            if (service)
                Copy(DataDir, Path.Combine(Root, "ZENLELIO", "MTB", "1.0.0.0"));
            // Mono's registry (the MDS stand-in's port entries): the server's and the editor's of these tests,
            // in the temporary folder, not the machine's
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "mtb-registry"));
            string bin = Path.Combine(Root, "bin");
            m_ServiceLock = service ? Path.Combine(Root, "service.lock") : null;
            var info = service
                ? new ProcessStartInfo("unshare", "-m --propagation private sh -c \"mkdir -p " + ServiceData + " && mount --bind " + Path.Combine(Root, "ZENLELIO") + " " + ServiceData +
                    " && exec mono-service -l:" + m_ServiceLock + " -d:. MTBService.exe\"")
                : new ProcessStartInfo("mono", "MTBProviderConsole.exe " + args);
            info.WorkingDirectory = bin;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process = Process.Start(info);
            Process.OutputDataReceived += (s, e) => { lock (m_Output) m_Output.WriteLine(e.Data); };
            Process.BeginOutputReadLine();
            if (service)
            {
                Process.WaitForExit();
                for (int i = 0; i < 300 && !File.Exists(m_ServiceLock); i++)
                    Thread.Sleep(100);
                Process = Process.GetProcessById(int.Parse(File.ReadAllText(m_ServiceLock).Trim()));
                // the service opens its IPC channel (a socket in the temporary folder) after it started
                for (int i = 0; i < 300 && !File.Exists(Path.Combine(Path.GetTempPath(), "MTBServer_1.0.0.0")); i++)
                    Thread.Sleep(100);
                Thread.Sleep(1000); // the socket is bound before the channel listens
            }
            for (int i = 0; i < 300 && !service && !Output.Contains("Hit <enter>"); i++)
                Thread.Sleep(100);
        }

        /// <summary>Presses Enter, as a user stops the console; true when it ended.</summary>
        public bool Stop()
        {
            if (m_ServiceLock == null && Process.HasExited)
                return true;
            if (m_ServiceLock == null)
            {
                Process.StandardInput.WriteLine();
                return Process.WaitForExit(30000);
            }
            Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
            for (int i = 0; i < 300 && Directory.Exists("/proc/" + Process.Id); i++)
                Thread.Sleep(100);
            return !Directory.Exists("/proc/" + Process.Id);
        }

        public void Dispose()
        {
            if (!Stop())
                Process.Kill();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(ServerRun).Assembly.CodeBase).LocalPath);
            while (!File.Exists(Path.Combine(dir, "MTB.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(from))
                if (Path.GetFileName(dir) != "tests" && Path.GetFileName(dir) != "log")
                    Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
