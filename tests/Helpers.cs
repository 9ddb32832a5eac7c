using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

// The tests share the registry key, the port names and the display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalvidor.Upgrade.Tests {

    /// <summary>
    /// Drives MainForm as a user would: shows it, pumps its messages, reads its private controls.
    /// </summary>
    static class Ui {

        public const String RegistryPath = "Software\\Dalvidor\\Upgrade";

        public static T Get<T>(object o, String name) {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>Shows the form as Program.Main does, so that its Load runs.</summary>
        public static MainForm Start() {
            MainForm f = new MainForm();
            f.Show();
            Application.DoEvents();
            return f;
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 30000) {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < timeoutMs) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(condition(), "condizione non raggiunta in tempo");
        }

        public static String StoredPort {
            get {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegistryPath))
                    return (String)rk.GetValue("ComPort");
            }
            set {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(RegistryPath))
                    rk.SetValue("ComPort", value);
            }
        }

        /// <summary>The image that an Intel HEX file describes, from 0x1D000000 up to its last byte, blanks as 0xFF.</summary>
        public static byte[] HexImage(byte[] hex) {
            Dictionary<int, byte> bytes = new Dictionary<int, byte>();
            int ext = 0;
            foreach (String line in new StreamReader(new MemoryStream(hex)).ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)) {
                byte[] r = Enumerable.Range(0, (line.Length - 1) / 2).Select(i => byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber)).ToArray();
                if (r[3] == 4)
                    ext = r[4] << 8 | r[5];
                else if (r[3] == 0)
                    for (int i = 0; i < r[0]; i++)
                        bytes[(ext << 16) + (r[1] << 8 | r[2]) + i - 0x1D000000] = r[4 + i];
            }
            byte[] image = Enumerable.Repeat((byte)0xFF, bytes.Keys.Max() + 1).ToArray();
            foreach (KeyValuePair<int, byte> b in bytes)
                image[b.Key] = b.Value;
            return image;
        }
    }

    /// <summary>
    /// Closes each modal window (a message box or a dialog) that opens while it lives, from a tick of
    /// a Windows Forms timer, after noting its caption and the main form's status text.
    /// </summary>
    sealed class DialogWatcher : IDisposable {

        public String Caption;
        public String Status;
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public DialogWatcher(MainForm main, Action<Form> close = null) {
            timer.Interval = 50;
            timer.Tick += delegate {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != main && f.Visible).ToList()) {
                    Status = Ui.Get<ToolStripStatusLabel>(main, "StatusLabelDescrizione").Text;
                    Caption = f.Text;
                    if (close != null)
                        close(f);
                    else
                        f.Close();
                }
            };
            timer.Start();
        }

        public void WaitForDialog(int timeoutMs = 60000) {
            Ui.WaitFor(() => Caption != null, timeoutMs);
        }

        public void Dispose() {
            timer.Dispose();
        }
    }

    /// <summary>A symbolic link under /dev that Mono's GetPortNames lists, removed on Dispose.</summary>
    class PortLink : IDisposable {

        public readonly String Name;

        public PortLink(String name, String target) {
            Name = name;
            Run("ln", "-sfn " + target + " " + name);
        }

        public static void Run(String file, String args) {
            Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }).WaitForExit();
        }

        public void Dispose() {
            File.Delete(Name);
        }
    }

    /// <summary>The board stand-in (stubs/board.py) on a pseudo-terminal linked under Port.</summary>
    sealed class Board : IDisposable {

        public const String Port = "/dev/ttyUSB5";
        public readonly String FlashOut = Path.GetTempFileName();
        public readonly String DataOut = Path.GetTempFileName();
        private readonly Process process;

        public Board(String args = "") {
            File.Delete(FlashOut);
            File.Delete(DataOut);
            String dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir);
            process = Process.Start(new ProcessStartInfo("python3", String.Format("{0} --port {1} --flash-out {2} --data-out {3} {4}",
                Path.Combine(dir, "stubs", "board.py"), Port, FlashOut, DataOut, args)) { UseShellExecute = false });
            Ui.WaitFor(() => File.Exists(Port), 10000);
        }

        public void Dispose() {
            if (!process.HasExited)
                PortLink.Run("kill", "-TERM " + process.Id);
            process.WaitForExit();
            File.Delete(FlashOut);
            File.Delete(DataOut);
        }
    }
}
