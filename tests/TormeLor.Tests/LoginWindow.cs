/*
 * Support for the form tests. ConfigServer runs a Python script as the configuration server and
 * waits until the PAC address serves text. LoginWindow's static constructor writes shell scripts
 * in place of the ssh, copy and browser programs; each script appends its arguments to a log file
 * that the tests read back. Each LoginWindow runs Form1 on its own STA thread with a message loop.
 * Its helpers run code on that thread, poll for conditions and close message boxes. Tests run one
 * at a time because they share these files, the port and Form1's static state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using gviewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TormeLor.Tests
{
    /// <summary>
    /// The stand-in configuration server on port 80, for the form tests.
    /// </summary>
    public class ConfigServer : IDisposable
    {
        /// <summary>
        /// Two servers, tried in this order; the tests expect ports 2201 and 2202.
        /// </summary>
        public const string Servers = "--server localhost:2201 --server localhost:2202";
        /// <summary>
        /// Static, so Start and Stop work from the fixture and from tests alike; each Start
        /// replaces the previous process.
        /// </summary>
        static Process process;

        public ConfigServer()
        {
            Start(Servers);
        }

        public void Dispose()
        {
            Stop();
        }

        public static void Start(string arguments)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output directory until a parent holds the stubs folder. If the
            // root is reached, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "stubs", "config_server.py")))
                dir = Path.GetDirectoryName(dir);
            process = Process.Start("python3", Path.Combine(dir, "stubs", "config_server.py") + " " + arguments);
            // Exceptions while the server is still starting are swallowed by WaitFor and retried.
            LoginWindow.WaitFor(() => new System.Net.WebClient().DownloadString(Program.PROXY_PAC_URL).Length > 0, "the configuration server");
        }

        public static void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// Form1 as Program runs it, on a thread of its own, with fake programs at bin\gcon.exe,
    /// Program.GSCP and Program.CHROME.
    /// </summary>
    class LoginWindow : IDisposable
    {
        public readonly Form1 Form;

        static LoginWindow()
        {
            // Relative paths such as bin/gcon.exe, gcon-*.sh and gcon-*.args resolve in the output
            // directory.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Environment.SetEnvironmentVariable("localappdata", Path.GetTempPath());
            Directory.CreateDirectory("bin");
            // Like plink and pscp, the fakes read an answer to a host key prompt from their input.
            WriteScript("bin/gcon.exe", "read answer\nid=$(echo \"$@\" | sed 's/.* -l \\([^ ]*\\) .*/\\1/')\n"
                + "echo \"$@\" >> gcon-$id.args\n. ./gcon-$id.sh\n");
            // Mono checks for the literal name bin\gcon.exe and starts bin/gcon.exe.
            Process.Start("cp", "bin/gcon.exe 'bin\\gcon.exe'").WaitForExit();
            // The browser fake appends its arguments as one line to "args" beside it.
            Directory.CreateDirectory(Path.GetDirectoryName(Program.CHROME));
            WriteScript(Program.CHROME, "echo \"$@\" >> \"$(dirname \"$0\")/args\"\n");
            Directory.CreateDirectory(Path.GetDirectoryName(Program.GSCP));
            // The copy fake reads one answer, then runs gscp-<second argument>.sh, which Gscp
            // names by port.
            WriteScript(Program.GSCP, "read answer\n. \"$(dirname \"$0\")/gscp-$2.sh\"\n");
        }

        static void WriteScript(string path, string body)
        {
            // The shebang and the executable bit let the system run these files directly.
            File.WriteAllText(path, "#!/bin/sh\n" + body);
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        /// <summary>The fake plink, for a login named id, runs this shell text after logging its arguments.</summary>
        public static void Gcon(string id, string behaviour)
        {
            // Deleting the log makes GconCalls count only calls made after this.
            File.WriteAllText("gcon-" + id + ".sh", behaviour + "\n");
            File.Delete("gcon-" + id + ".args");
        }

        /// <summary>The fake pscp, for a server at this port, runs this shell text.</summary>
        public static void Gscp(string port, string behaviour)
        {
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(Program.GSCP), "gscp-" + port + ".sh"), behaviour + "\n");
        }

        public static string[] GconCalls(string id)
        {
            // One line per call, or an empty array if the fake never ran.
            return File.Exists("gcon-" + id + ".args") ? File.ReadAllLines("gcon-" + id + ".args") : new string[0];
        }

        static string ChromeArgs
        {
            get { return Path.Combine(Path.GetDirectoryName(Program.CHROME), "args"); }
        }

        public static string[] ChromeCalls()
        {
            return File.Exists(ChromeArgs) ? File.ReadAllLines(ChromeArgs) : new string[0];
        }

        public static void ClearChromeCalls()
        {
            File.Delete(ChromeArgs);
        }

        public LoginWindow()
        {
            // Each window starts with an empty browser log.
            ClearChromeCalls();
            Form1 form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // The form gets its own message loop, so the test thread can block and poll while the
            // UI keeps working.
            Thread thread = new Thread(() =>
            {
                form = new Form1();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the test host alive.
            thread.IsBackground = true;
            thread.Start();
            // Waits up to 30 seconds for the Shown event.
            Assert.True(shown.WaitOne(30000), "the login window opens");
            Form = form;
        }

        /// <summary>
        /// Ends the tunnel for good, so that no restart runs into a later test: Form1's id is static.
        /// </summary>
        public void Dispose()
        {
            // Setting retry to its maximum stops further restarts before the ssh process is
            // killed.
            typeof(Form1).GetField("retry", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Form, Program.MAX_CONNECTION_RETRY);
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, for example
                // when the tunnel already ended.
                Process.GetProcessById((int)Field("sshProcessId")).Kill();
            }
            catch (ArgumentException) { }
        }

        public T Control<T>(string name) where T : Control
        {
            // Searches direct children only and takes the first match; a missing name throws an
            // index error.
            return (T)Form.Controls.Find(name, false)[0];
        }

        public object Field(string name)
        {
            // Static is included so static fields such as the ssh process id are found; GetValue
            // ignores the instance for them.
            return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(Form);
        }

        public void OnUi(Action action)
        {
            // Invoke blocks until the UI thread has run the action.
            Form.Invoke(action);
        }

        public T OnUi<T>(Func<T> read)
        {
            return (T)Form.Invoke(read);
        }

        public void Login(string id, string password, bool save)
        {
            OnUi(() =>
            {
                Control<TextBox>("txtId").Text = id;
                Control<TextBox>("txtPassword").Text = password;
                Control<CheckBox>("cbSaveLoginInfo").Checked = save;
            });
            // BeginInvoke does not wait, because the click may open a modal message box that would
            // block this thread.
            Form.BeginInvoke((Action)(() => Control<Button>("btnLogin").PerformClick()));
        }

        /// <summary>Waits for the message box with this caption, closes it and returns its text.</summary>
        public static string CloseMessageBox(string caption)
        {
            Form box = null;
            // Polls every open form for the caption; any exception while reading counts as not yet
            // found.
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == caption)) != null, caption);
            string text = string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text));
            // The box is closed on its own UI thread.
            box.Invoke((Action)box.Close);
            return text;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // Checks every 100 ms until the deadline; an exception from the condition counts as
            // false.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                try
                {
                    if (condition()) return;
                }
                catch (Exception) { }
            }
            Assert.Fail("timed out waiting for " + what);
        }
    }
}
