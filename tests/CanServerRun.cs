using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using ZENLELIO.MTB.Api;

namespace MTB.Tests
{
    /// <summary>
    /// Starts the server as the program is started (mono bin/MTBProviderConsole.exe, working dir bin,
    /// stdin kept open, stopped with Enter) against a temporary copy of bin/ and CommonAppData/.
    /// One server at a time (one IPC port name): tests using it belong to the collection "MTB server".
    /// The server inherits this process's temp directory, where the IPC sockets live.
    /// </summary>
    public sealed class CanServerRun : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "mtbcan_" + Path.GetRandomFileName());
        private readonly Process m_Server;

        public CanServerRun(Action<XmlDocument> editConfiguration = null)
        {
            string bin = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            Copy(bin, Path.Combine(Root, "bin"));
            Copy(Path.Combine(Path.GetDirectoryName(bin), "CommonAppData"), Path.Combine(Root, "CommonAppData"));
            // the server resolves the client's event sinks by their type
            File.Copy(typeof(CanServerRun).Assembly.Location, Path.Combine(Root, "bin", "MTB.Tests.dll"));
            if (editConfiguration != null)
            {
                string file = Path.Combine(Root, "CommonAppData", "Active Configuration.xml");
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                editConfiguration(doc);
                doc.Save(file);
            }
            // The device exchange file of the ThreadMessaging stand-in outlives a server that did not
            // end cleanly; only one server runs at a time here, so an old one is stale.
            File.Delete(Path.Combine(Path.GetTempPath(), "MTBServerExchanger.mmf"));
            ProcessStartInfo info = new ProcessStartInfo("mono", "MTBProviderConsole.exe");
            info.WorkingDirectory = Path.Combine(Root, "bin");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            m_Server = Process.Start(info);
            string line;
            while ((line = m_Server.StandardOutput.ReadLine()) != null && !line.StartsWith("Hit <enter>"))
                Assert(!line.StartsWith("Not possible"), line);
            Assert(line != null, "server ended");
            new Thread(delegate() { m_Server.StandardOutput.ReadToEnd(); }) { IsBackground = true }.Start();
        }

        private static void Assert(bool ok, string message)
        {
            if (!ok)
                throw new InvalidOperationException("MTB server: " + message);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                if (Path.GetFileName(dir) != "tests")
                    Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        /// <summary>The connection of the last client logged in.</summary>
        public MTBConnection Connection;

        /// <summary>Logs a client in and returns its root.</summary>
        public IMTBRoot Login(out string clientID)
        {
            MTBConnection connection = Connection = new MTBConnection();
            connection.Login("en", out clientID);
            connection.Init(clientID);
            return connection.GetRoot(clientID);
        }

        public void Dispose()
        {
            try
            {
                m_Server.StandardInput.WriteLine();
                if (!m_Server.WaitForExit(20000))
                    m_Server.Kill();
            }
            finally
            {
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>Client sink for changer events, called back by the server.</summary>
    public class ChangerEventSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Changed = new ManualResetEvent(false);
        public readonly ManualResetEvent Settled = new ManualResetEvent(false);
        public short ChangedTo;
        public short SettledAt;

        public void OnPositionChanged(short position)
        {
            ChangedTo = position;
            Changed.Set();
        }

        public void OnPositionSettled(short position)
        {
            SettledAt = position;
            Settled.Set();
        }
    }

    /// <summary>Client sink for the CAN bus monitor of the server configuration.</summary>
    public class CanMonitorSink : MTBEventSinkBase
    {
        public readonly ManualResetEvent Sent = new ManualResetEvent(false);
        public readonly ManualResetEvent Received = new ManualResetEvent(false);

        public void OnMonitorMessage(object monMode, short portNbr, string stTime, object msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNbr, short cmdSubNbr, short sPID, object vData)
        {
            if (monMode.ToString().Contains("SendMsg"))
                Sent.Set();
            if (monMode.ToString().Contains("ReceiveMsg"))
                Received.Set();
        }
    }
}
