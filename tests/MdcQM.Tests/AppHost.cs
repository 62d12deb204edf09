using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MdcQM;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MdcQM.Tests
{
    /// <summary>
    /// Starts the program as Program.Main joins it: a log and a Profile.xml in a temporary folder,
    /// the stand-ins' settings pointing at this machine, frmMain running on its own UI thread.
    /// </summary>
    internal sealed class AppHost : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "mdcqm-" + Guid.NewGuid().ToString("N"));
        public readonly string DataFile;
        public readonly int IBPort = FreePort();
        public readonly int DDEPort = FreePort();
        public frmMain Main;
        private readonly Thread ui;

        public AppHost(bool mdc = true, bool ib = true, bool dde = true, bool autoRun = true, string extra = "")
        {
            Directory.CreateDirectory(Dir);
            DataFile = Path.Combine(Dir, "data.txt");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.txt"), DataFile);
            Environment.SetEnvironmentVariable("MDCAPI_DATA", DataFile);
            Environment.SetEnvironmentVariable("NDDE_PORT", DDEPort.ToString());
            string auto = autoRun.ToString();
            File.WriteAllText(ProfilePath, "<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><Main><Plugins>" +
                (mdc ? "<MDC><Key>MDC</Key><Alias>遠端</Alias><AutoRun>" + auto + "</AutoRun><IPPort>localhost:9000</IPPort><ID>demo</ID><Password>demo123</Password></MDC>" : "") +
                (ib ? "<IB><Key>IB</Key><Alias>IB</Alias><AutoRun>" + auto + "</AutoRun><Port>" + IBPort + "</Port></IB>" : "") +
                (dde ? "<DDE><Key>DDE</Key><Alias>DDE</Alias><AutoRun>" + auto + "</AutoRun><Service>MDC</Service></DDE>" : "") +
                extra + "</Plugins></Main></profile>");
            LogCenter.Log = new LogCenter(Dir);
            ProfileCenter.Profile = new ProfileCenter(ProfilePath);
            var shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                Main = new frmMain();
                Main.Shown += (s, e) => shown.Set();
                Application.Run(Main);
                // The log window frmMain keeps hidden is never disposed. At the runner's exit the
                // finalizer of each of its tool strip combo boxes would reach mono's X11 driver
                // after it is gone, and the exit would time out.
                object logForm = typeof(frmMain).GetField("logForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main);
                foreach (string box in new[] { "cbSvc", "cbLimit" })
                    GC.SuppressFinalize(typeof(frmLogViewer).GetField(box, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(logForm));
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            Assert.True(shown.WaitOne(30000), "frmMain was not shown");
        }

        public string ProfilePath { get { return Path.Combine(Dir, "Profile.xml"); } }

        public IProxy Plugin(string key)
        {
            return Ui(() => Main.Plugins.First(p => p.UKey == key));
        }

        public T Ui<T>(Func<T> f)
        {
            return (T)Main.Invoke(f);
        }

        public void Ui(Action a)
        {
            Main.Invoke(a);
        }

        /// <summary>
        /// Appends lines to the stand-in's data file, as the MDC server's changes.
        /// </summary>
        public void Append(params string[] lines)
        {
            File.AppendAllText(DataFile, string.Join("\n", lines) + "\n");
        }

        public static void WaitUntil(Func<bool> condition, string what, int ms = 15000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Answers the message box the program shows, as a user would.
        /// </summary>
        public static void Answer(DialogResult answer)
        {
            Form box = null;
            WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"))) != null, "a message box");
            box.Invoke(new Action(() => box.DialogResult = answer));
        }

        /// <summary>
        /// The user closes the window and confirms; then as Program.Main does: Profile.xml is saved
        /// and the log stops.
        /// </summary>
        public void Dispose()
        {
            if (ui.IsAlive)
            {
                // A balloon tip left by an error log can hang mono's runner at exit, so the tray
                // icon goes first.
                Ui(() => ((NotifyIcon)typeof(frmMain).GetField("notify", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Main)).Visible = false);
                Main.BeginInvoke(new Action(Main.Close));
                Answer(DialogResult.Yes);
                ui.Join(30000);
            }
            ProfileCenter.Profile.Save();
            LogCenter.Log.Stop();
        }
    }
}
