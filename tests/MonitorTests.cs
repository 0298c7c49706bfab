using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BelbeNia;
using Xunit;
using ZENLELIO.MTB.Api;
using Form1 = ZENLELIO.MTB.MTBMonitor.Form1;

namespace MTB.Tests
{
    /// <summary>
    /// The monitor program (047) in this process: its Form1 runs on an STA thread with a message
    /// loop, as Main starts it; the tests call the form's own handlers.
    /// </summary>
    public sealed class MonitorRun : IDisposable
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        readonly Thread m_Thread;
        public Form1 Form;

        /// <summary>Starts the program as "MTBMonitor.exe" (useMTB) or "MTBMonitor.exe NOMTB".</summary>
        public MonitorRun(bool useMTB)
        {
            typeof(Form1).GetField("g_UseMTB", Any).SetValue(null, useMTB);
            ManualResetEvent shown = new ManualResetEvent(false);
            m_Thread = new Thread(delegate()
            {
                Form = new Form1();
                Form.Shown += delegate { shown.Set(); };
                Application.Run(Form);
            });
            m_Thread.SetApartmentState(ApartmentState.STA);
            m_Thread.IsBackground = true;
            m_Thread.Start();
            Assert.True(shown.WaitOne(30000), "monitor window shown");
        }

        /// <summary>Runs a member of the form on its thread (a handler gets (null, EventArgs.Empty)).</summary>
        public object Call(string name, params object[] args)
        {
            return Form.Invoke(new Func<object>(delegate
            {
                MethodInfo method = typeof(Form1).GetMethod(name, Any);
                if (args.Length == 0 && method.GetParameters().Length == 2)
                    args = new object[] { null, EventArgs.Empty };
                return method.Invoke(Form, args);
            }));
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Form1).GetField(name, Any).GetValue(Form);
        }

        /// <summary>The text of the message window.</summary>
        public string Text
        {
            get { return (string)Form.Invoke(new Func<string>(delegate { return Field<RichTextBox>("MonitorWindow").Text; })); }
        }

        /// <summary>Waits until the message window stops changing (messages on their way are shown); returns its text.</summary>
        public string WaitStill()
        {
            string before = Text;
            for (int i = 0; i < 30; i++)
            {
                Thread.Sleep(1000);
                string now = Text;
                if (now == before)
                    break;
                before = now;
            }
            return before;
        }

        /// <summary>Waits until the message window shows a line matching pattern; returns that line.</summary>
        public string WaitForLine(string pattern, int timeout = 15000)
        {
            for (int waited = 0; waited < timeout; waited += 200)
            {
                Match match = Regex.Match(Text, "^.*" + pattern + ".*$", RegexOptions.Multiline);
                if (match.Success)
                    return match.Value;
                Thread.Sleep(200);
            }
            Assert.Fail("no line '" + pattern + "' in:\n" + Text);
            return null;
        }

        /// <summary>
        /// Clicks a button whose handler asks for a file (Save, Load) and answers its file dialog
        /// (Mono's own WinForms dialog, in Application.OpenForms) as a user does: picks the file
        /// type, types the path, presses the Save/Open button.
        /// </summary>
        public void ChooseFile(string handler, string path, int fileType)
        {
            // Mono's file dialog opens in the desktop folder and stops at a message box where
            // there is none, as on a fresh machine
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            IAsyncResult clicked = Form.BeginInvoke(new Action(delegate { Call(handler); }));
            Form dialog = null;
            for (int i = 0; i < 300 && dialog == null; i++)
            {
                Thread.Sleep(100);
                try
                {
                    foreach (Form form in Application.OpenForms)
                        if (form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && form.Visible)
                            dialog = form;
                }
                catch (InvalidOperationException)
                {	// the list changed while looking
                }
            }
            Assert.NotNull(dialog);
            dialog.Invoke(new Action(delegate
            {
                object owner = dialog.GetType().GetField("owner", Any).GetValue(dialog);
                Func<string, object> part = delegate(string name) { return typeof(FileDialog).GetField(name, Any).GetValue(owner); };
                ((ComboBox)part("fileTypeComboBox")).SelectedIndex = fileType;
                ((ComboBox)part("fileNameComboBox")).Text = path;
                ((Button)part("openSaveButton")).PerformClick();
            }));
            for (int i = 0; i < 100 && !clicked.IsCompleted; i++)
                Thread.Sleep(100);
            Assert.True(clicked.IsCompleted, handler + " still waits: " + Application.OpenForms[Application.OpenForms.Count - 1].Text);
            Form.EndInvoke(clicked);
        }

        public void Dispose()
        {
            Form.BeginInvoke(new Action(Form.Close));
            if (!m_Thread.Join(30000))
                throw new TimeoutException("monitor did not end");
        }
    }

    /// <summary>
    /// The monitor GUI (047), each job from the program's start, against the server of
    /// tests/ServerRun.cs (or, for NOMTB, the CAN-server stand-in in this process).
    /// </summary>
    public class MonitorTests
    {
        /// <summary>Moves the filter changer of the shipped configuration as a second client.</summary>
        static void MoveChanger(short position)
        {
            MTBConnection connection = new MTBConnection();
            string id;
            connection.Login("en", out id);
            IMTBChanger changer = (IMTBChanger)connection.GetRoot(id).GetComponent("MTBFilterChanger");
            changer.SetPosition(id, position, MTBCmdSetModes.Synchronous);
            Assert.Equal(position, changer.Position);
            connection.Logout(id);
        }

        const string Time = @"\d\d:\d\d:\d\d\.\d\d\d";
        const string CanSent = Time + @" \([0-9A-F]{4}\)<-";
        const string CanReceived = Time + @" \([0-9A-F]{4}\)->";
        const string ApiCall = Time + @" \( MTB\)<-.*SetPosition";

        /// <summary>Moves the changer and waits until the monitor lists the traffic.</summary>
        static void ShowTraffic(MonitorRun monitor)
        {
            MoveChanger(2);
            monitor.WaitForLine(CanSent);
            monitor.WaitForLine(CanReceived);
            monitor.WaitForLine(ApiCall);
        }

        [Fact]
        public void ListsCanMessagesAndApiCallsWhileAClientMovesAComponent()
        {
            using (ServerRun server = new ServerRun())
            using (MonitorRun monitor = new MonitorRun(true))
            {
                ShowTraffic(monitor);
            }
        }

        [Fact]
        public void PortFilterHidesTheApiCalls()
        {
            using (ServerRun server = new ServerRun())
            using (MonitorRun monitor = new MonitorRun(true))
            {
                ShowTraffic(monitor);
                UCComboBoxText(monitor, "textBoxPort", "-MTB");
                try
                {
                    // the box raises TextChanged when the user stopped typing for a second
                    string shown = monitor.Text;
                    for (int i = 0; i < 50 && (shown.Contains("( MTB)") || !Regex.IsMatch(shown, CanSent)); i++)
                    {
                        Thread.Sleep(200);
                        shown = monitor.Text;
                    }
                    Assert.DoesNotContain("( MTB)", shown);
                    Assert.Matches(CanSent, shown);
                }
                finally
                {
                    UCComboBoxText(monitor, "textBoxPort", "");
                }
                monitor.WaitForLine(ApiCall);
            }
        }

        /// <summary>Types into one of the filter boxes (its handler runs on TextChanged).</summary>
        static void UCComboBoxText(MonitorRun monitor, string box, string text)
        {
            monitor.Form.Invoke(new Action(delegate { monitor.Field<Control>(box).Text = text; }));
        }

        [Fact]
        public void FindSelectsTheText()
        {
            using (ServerRun server = new ServerRun())
            using (MonitorRun monitor = new MonitorRun(true))
            {
                ShowTraffic(monitor);
                monitor.Call("buttonStop_Click");
                monitor.WaitStill();
                RichTextBox window = monitor.Field<RichTextBox>("MonitorWindow");
                // Ctrl+F opens the find window; its Find button searches on from the caret, which
                // the user put at the top (all in one call, so the display timer cannot move it)
                monitor.Call("Form1_KeyDown", null, new KeyEventArgs(Keys.Control | Keys.F));
                monitor.Form.Invoke(new Action(delegate
                {
                    window.Select(0, 0);
                    Form find = monitor.Form.OwnedForms[0];
                    find.Controls.Find("ucComboBoxFind", true)[0].Text = "SetPosition";
                    ((Button)find.Controls.Find("buttonFind", true)[0]).PerformClick();
                    Assert.Equal("SetPosition", window.SelectedText);
                    Assert.Equal(window.Text.IndexOf("SetPosition"), window.SelectionStart);
                }));
            }
        }

        [Fact]
        public void SavesMonAndTxtAndLoadsTheMonBack()
        {
            string mon = Path.Combine(Path.GetTempPath(), "monitor-" + Guid.NewGuid().ToString("N") + ".mon");
            string txt = Path.ChangeExtension(mon, ".txt");
            try
            {
                using (ServerRun server = new ServerRun())
                using (MonitorRun monitor = new MonitorRun(true))
                {
                    ShowTraffic(monitor);
                    monitor.Call("buttonStop_Click");
                    string shown = monitor.WaitStill();

                    monitor.ChooseFile("buttonSave_Click", mon, 0);
                    monitor.ChooseFile("buttonSave_Click", txt, 1);
                    Assert.Equal(shown.Replace("\r", ""), File.ReadAllText(txt).Replace("\r", ""));

                    monitor.Call("buttonClear_Click");
                    Assert.Equal("", monitor.Text);
                    monitor.ChooseFile("buttonLoad_Click", mon, 0);
                    for (int i = 0; i < 50 && monitor.Text != shown; i++)
                        Thread.Sleep(200);
                    Assert.Equal(shown, monitor.Text);
                }
            }
            finally
            {
                File.Delete(mon);
                File.Delete(txt);
            }
        }

        /// <summary>A simulated node that answers every message with its data.</summary>
        class EchoNode : ISimulatedNode
        {
            public void Receive(CZCom_MessageType msgType, short destAddr, short sourceAddr, short cmdClass, short cmdNr, short subNr, short pid, object data, CanReply reply)
            {
                reply(msgType, sourceAddr, destAddr, cmdClass, cmdNr, subNr, pid, data);
            }
        }

        [Fact]
        public void NomtbShowsTheCanServerTrafficDirectly()
        {
            EchoNode node = new EchoNode();
            SimulatedBus.Attach(CZCom_PortType.CZCom_PortType_CANusb, 0x42, node);
            try
            {
                using (MonitorRun monitor = new MonitorRun(false))
                {
                    PortClass port = new PortClass();
                    Assert.True(port.ConnectSync(0, CZCom_PortType.CZCom_PortType_CANusb, 0x42, null));
                    Assert.True(port.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, 0x21, 0x10, 0x18, 0x02, 0x07, 1, new byte[] { 0x01, 0x02, 0x07, 0xAB }));

                    monitor.WaitForLine(Time + @" \(0042\)<- 21 10 .* AB");
                    monitor.WaitForLine(Time + @" \(0042\)-> 10 21 .* AB");
                    // a text payload shows as sent in colour, braces and backslash too
                    monitor.Form.Invoke(new Action(delegate { monitor.Field<CheckBox>("checkBoxColored").Checked = true; }));
                    Assert.True(port.SendMessage(CZCom_MessageType.CZCom_MessageType_String, 0, 0, 0, 0, 0, 1, @"SET {1} C:\"));
                    monitor.WaitForLine(Time + @" \(0042\)<-SET \{1} C:\\");
                    Assert.DoesNotContain("( MTB)", monitor.Text);
                }
            }
            finally
            {
                SimulatedBus.Detach(CZCom_PortType.CZCom_PortType_CANusb, 0x42, node);
            }
        }

        [Fact]
        public void MonitorOpenedAgainListsEachCanMessageOnce()
        {
            using (ServerRun server = new ServerRun())
                for (int i = 0; i < 3; i++)
                    using (MonitorRun monitor = new MonitorRun(true))
                    {
                        ShowTraffic(monitor);
                        string[] can = Regex.Matches(monitor.WaitStill(), "^" + Time + @" \(0001\).*$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Value).ToArray();
                        // a doubled monitor repeats every line; a device may itself send one message twice within a millisecond
                        Assert.True((can.Length - can.Distinct().Count()) * 4 < can.Length, string.Join("\n", can));
                    }
        }

        [Fact]
        public void KilledMonitorGoesWithItsClient()
        {
            using (ServerRun server = new ServerRun())
            {
                ProcessStartInfo info = new ProcessStartInfo("mono", "MTBMonitor.exe");
                info.WorkingDirectory = Path.Combine(server.Root, "bin");
                info.UseShellExecute = false;
                info.EnvironmentVariables["MONO_IOMAP"] = "all";
                Process monitor = Process.Start(info);
                // its window shows once it has logged in and subscribed
                Process.Start("xdotool", "search --sync --onlyvisible --pid " + monitor.Id).WaitForExit(60000);
                monitor.Kill();
                string log = Path.Combine(server.Root, "bin", "log", "MTBProviderConsole.log");
                for (int i = 0; i < 100 && !File.ReadAllText(log).Contains("Heartbeat: Start removing client"); i++)
                    Thread.Sleep(200);
                int seen = server.Output.Length;
                MoveChanger(2);
                Thread.Sleep(2000);
                Assert.DoesNotContain("OnMonitorMessageEvent", server.Output.Substring(seen));
            }
        }

        [Fact]
        public void NomtbBesideTheServerListsItsCanMessages()
        {
            using (ServerRun server = new ServerRun())
            using (MonitorRun monitor = new MonitorRun(false))
            {
                MoveChanger(2);
                monitor.WaitForLine(CanSent);
                monitor.WaitForLine(CanReceived);
            }
        }

        [Fact]
        public void StopHoldsTheListAndStartResumes()
        {
            using (ServerRun server = new ServerRun())
            using (MonitorRun monitor = new MonitorRun(true))
            {
                ShowTraffic(monitor);
                Button stop = monitor.Field<Button>("buttonStop");
                monitor.Call("buttonStop_Click");
                Assert.Equal("Start", (string)monitor.Form.Invoke(new Func<string>(delegate { return stop.Text; })));
                string held = monitor.WaitStill();

                MoveChanger(3);
                Thread.Sleep(2000);
                Assert.Equal(held, monitor.Text);

                monitor.Call("buttonStop_Click");
                Assert.Equal("Stop", (string)monitor.Form.Invoke(new Func<string>(delegate { return stop.Text; })));
                MoveChanger(1);
                monitor.WaitForLine(@"SetPosition\([^,]*, 1,");
            }
        }
    }
}
