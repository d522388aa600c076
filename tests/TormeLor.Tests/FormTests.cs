/*
 * Drives Form1 from end to end through LoginWindow, with fake ssh, copy and browser programs and a
 * configuration server shared by the class. Each test gives its fake ssh program a behaviour for
 * its own login name, so every test reads only its own argument log. Results are checked through
 * those logs, the saved settings, message box captions, tray state and the login button. Tests
 * that stop or reconfigure the configuration server restart it with the default servers in a
 * finally block, because the fixture is shared by the whole class.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using gviewer;
using Xunit;

namespace TormeLor.Tests
{
    /// <summary>
    /// The fixture starts the configuration server once for the class; each test's window is
    /// disposed afterwards.
    /// </summary>
    public class FormTests : IClassFixture<ConfigServer>, IDisposable
    {
        LoginWindow window;

        public void Dispose()
        {
            if (window != null) window.Dispose();
        }

        static Properties.Settings Settings
        {
            get
            {
                // Reload discards unsaved in-memory values and reads what was persisted, so
                // assertions see what Form1 actually saved.
                Properties.Settings.Default.Reload();
                return Properties.Settings.Default;
            }
        }

        [Fact]
        public void StartOpensLoginWindowWithSavedLogin()
        {
            // A fresh local app data directory, so the test can check that Form1 creates the
            // browser profile folder under it.
            string appData = Path.Combine(Path.GetTempPath(), "tormelor-appdata-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("localappdata", appData);
            Properties.Settings.Default.login = "alice";
            Properties.Settings.Default.password = "secret";
            Properties.Settings.Default.Save();

            Form1 form = null;
            // WinForms controls need an STA thread; only the constructor runs here, with no
            // message loop, which is enough for the title and text boxes.
            Thread t = new Thread(() => form = new Form1());
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();

            Assert.Equal("TormeLor v" + Program.VERSION, form.Text);
            Assert.Equal("alice", form.Controls.Find("txtId", false)[0].Text);
            Assert.Equal("secret", form.Controls.Find("txtPassword", false)[0].Text);
            Assert.True(Directory.Exists(Path.Combine(appData, "Chromium", "User Data")));
        }

        [Fact]
        public void SaveLoginKeepsOrClearsLoginAndPassword()
        {
            LoginWindow.Gcon("saver", "echo 'Access denied'");
            window = new LoginWindow();

            // "Access denied" from the fake ssh makes Form1 show Login Failed, after the login has
            // been saved.
            window.Login("saver", "pw 1", true);
            LoginWindow.CloseMessageBox("Login Failed");
            Assert.Equal("saver", Settings.login);
            // The saved password does not contain the typed text, yet a new window shows it again,
            // so Form1 stores it changed and turns it back on load.
            Assert.DoesNotContain("pw 1", Settings.password);
            LoginWindow again = new LoginWindow();
            Assert.Equal("pw 1", again.OnUi(() => again.Control<TextBox>("txtPassword").Text));

            // Waits until the button is usable again before the second attempt with saving turned
            // off.
            LoginWindow.WaitFor(() => window.OnUi(() => window.Control<Button>("btnLogin").Enabled), "the Login button");
            window.Login("saver", "pw 1", false);
            LoginWindow.CloseMessageBox("Login Failed");
            Assert.Equal("", Settings.login);
            Assert.Equal("", Settings.password);
        }

        [Fact]
        public void ConfigurationServerGivesTheServerToConnectTo()
        {
            // An empty behaviour makes the fake ssh exit with no output, which ends in Connection
            // Failed.
            LoginWindow.Gcon("config", "");
            window = new LoginWindow();

            window.Login("config", "secret", false);
            LoginWindow.CloseMessageBox("Connection Failed");

            // The first attempt uses the first server given by the configuration server, port
            // 2201, with the tunnel and credentials on the command line.
            Assert.Equal("-C -P 2201 -L " + Program.FORWARD_PORT + ":localhost:" + Program.PROXY_PORT
                + " -l config -pw secret localhost", LoginWindow.GconCalls("config")[0]);
        }

        [Fact]
        public void UnreachableConfigurationServerGivesDefaultServersAndProxyWithoutPac()
        {
            LoginWindow.Gcon("fallback", "echo 'Last login: today'; exec sleep 5");
            window = new LoginWindow();
            // With the configuration server stopped, Form1 must fall back to DEFAULT_SSH_SERVERS
            // and a fixed proxy instead of the PAC address.
            ConfigServer.Stop();
            try
            {
                window.Login("fallback", "secret", false);
                LoginWindow.WaitFor(() => LoginWindow.ChromeCalls().Length == 1, "the browser");
            }
            finally
            {
                ConfigServer.Start(ConfigServer.Servers);
            }

            Assert.Contains("-P " + Program.DEFAULT_SSH_SERVERS[0].getPort() + " ", LoginWindow.GconCalls("fallback")[0]);
            Assert.StartsWith("--proxy-server=localhost:" + Program.FORWARD_PORT + " ", LoginWindow.ChromeCalls()[0]);
        }

        [Fact]
        public void LastLoginStartsBrowserAndGoesToTray()
        {
            // "Last login" counts as a successful login; exec sleep 5 keeps the process alive as a
            // running tunnel.
            LoginWindow.Gcon("tunnel", "echo 'Last login: today'; exec sleep 5");
            window = new LoginWindow();

            window.Login("tunnel", "secret", false);
            LoginWindow.WaitFor(() => LoginWindow.ChromeCalls().Length == 1, "the browser");
            NotifyIcon tray = (NotifyIcon)window.Field("notifyIcon1");
            LoginWindow.WaitFor(() => !window.Form.Visible && tray.Visible, "the tray icon");

            string args = LoginWindow.ChromeCalls()[0];
            // The start page gets the login name, a 16-digit lowercase hex auth value and the
            // version, after the PAC option.
            Assert.Matches("^--proxy-pac-url=" + Regex.Escape(Program.PROXY_PAC_URL) + " " + Regex.Escape(Program.START_PAGE_URL)
                + "\\?name=tunnel&auth=[0-9a-f]{16}&ver=" + Regex.Escape(Program.VERSION) + "$", args);
            // The same arguments are saved so a desktop start can open the browser later.
            Assert.Equal(args, Settings.chrome_args);
            Assert.Same(window.Field("onlineIcon"), tray.Icon);
        }

        [Fact]
        public void AutoServerSelectionCountsOnTheButtonAndConnectsToTheFasterServer()
        {
            // Port 2201 answers after 2 seconds and 2202 after 0.2, so 2202 must be picked; the
            // empty ssh behaviour then ends in Connection Failed.
            LoginWindow.Gscp("2201", "sleep 2");
            LoginWindow.Gscp("2202", "sleep 0.2");
            LoginWindow.Gcon("auto", "");
            window = new LoginWindow();
            ConfigServer.Stop();
            ConfigServer.Start("--auto " + ConfigServer.Servers);
            try
            {
                window.Login("auto", "secret", false);
                // While the servers are measured, the login button shows "Count: ".
                LoginWindow.WaitFor(() => window.OnUi(() => window.Control<Button>("btnLogin").Text).StartsWith("Count: "), "the count");
                LoginWindow.CloseMessageBox("Connection Failed");
            }
            finally
            {
                ConfigServer.Stop();
                ConfigServer.Start(ConfigServer.Servers);
            }

            Assert.Contains("-P 2202 ", LoginWindow.GconCalls("auto")[0]);
        }

        [Fact]
        public void WrongPasswordShowsLoginFailedAndTriesNoOtherServer()
        {
            LoginWindow.Gcon("denied", "echo 'Access denied'");
            window = new LoginWindow();

            window.Login("denied", "wrong", false);
            LoginWindow.CloseMessageBox("Login Failed");

            LoginWindow.WaitFor(() => window.OnUi(() =>
                window.Control<Button>("btnLogin").Enabled && window.Control<Button>("btnLogin").Text == "Login"), "the Login button");
            // Gives Form1 time for any further attempt, so Single also proves that no second
            // server was tried.
            Thread.Sleep(1000);
            Assert.Single(LoginWindow.GconCalls("denied"));
        }

        [Fact]
        public void FailoverTriesEachServerThenShowsConnectionFailed()
        {
            LoginWindow.Gcon("failover", "");
            window = new LoginWindow();

            window.Login("failover", "secret", false);
            LoginWindow.CloseMessageBox("Connection Failed");

            string[] calls = LoginWindow.GconCalls("failover");
            // With no output from either server, both configured servers are tried in order, 2201
            // then 2202.
            Assert.Equal(2, calls.Length);
            Assert.Contains("-P 2201 ", calls[0]);
            Assert.Contains("-P 2202 ", calls[1]);
            LoginWindow.WaitFor(() => window.OnUi(() => window.Control<Button>("btnLogin").Enabled), "the Login button");
        }

        [Fact]
        public void UnknownHostKeyIsNotAccepted()
        {
            // The fake only reports a login if it read "y" as the answer; Form1 gets no login on
            // either server and starts no browser.
            LoginWindow.Gcon("hostkey", "echo 'Store key in cache? (y/n, Return cancels connection, i for more info)'; "
                + "[ \"$answer\" = y ] && echo 'Last login: today' && exec sleep 5");
            window = new LoginWindow();

            window.Login("hostkey", "secret", false);
            LoginWindow.CloseMessageBox("Connection Failed");

            Assert.Equal(2, LoginWindow.GconCalls("hostkey").Length);
            Assert.Empty(LoginWindow.ChromeCalls());
        }

        [Fact]
        public void LostTunnelIsRestartedThenTrayConnectReconnects()
        {
            // Connects once, then the server is gone.
            LoginWindow.Gcon("retry", "[ $(wc -l < gcon-retry.args) = 1 ] && echo 'Last login: today'; sleep 1");
            // The fake logs its arguments before running this, so the log has one line only on the
            // first call; later calls stay silent for a second and exit.
            window = new LoginWindow();
            NotifyIcon tray = (NotifyIcon)window.Field("notifyIcon1");
            // The second tray menu item, used here as Connect.
            ToolStripItem connect = tray.ContextMenuStrip.Items[1];

            window.Login("retry", "secret", false);
            LoginWindow.WaitFor(() => connect.Enabled, "the Connect menu", 60);
            // One first call plus MAX_CONNECTION_RETRY restarts, for example 1 + 5 = 6 lines.
            Assert.Equal(1 + Program.MAX_CONNECTION_RETRY, LoginWindow.GconCalls("retry").Length);
            LoginWindow.WaitFor(() => tray.Icon == window.Field("offlineIcon"), "the offline icon");

            // Gcon also clears the argument log, so Single below counts only the reconnect.
            LoginWindow.Gcon("retry", "echo 'Last login: today'; exec sleep 2");
            window.OnUi(() => connect.PerformClick());
            LoginWindow.WaitFor(() => tray.Icon == window.Field("onlineIcon"), "the online icon");
            Assert.Single(LoginWindow.GconCalls("retry"));
            Assert.False(connect.Enabled);
        }

        [Fact]
        public void DoubleClickOnTrayIconStartsBrowserAgain()
        {
            LoginWindow.Gcon("again", "echo 'Last login: today'; exec sleep 5");
            window = new LoginWindow();
            window.Login("again", "secret", false);
            LoginWindow.WaitFor(() => LoginWindow.ChromeCalls().Length == 1, "the browser");

            // The handler is private, so it is called by reflection on the UI thread with null
            // sender and event arguments.
            window.OnUi(() => typeof(Form1).GetMethod("notifyIcon1_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window.Form, new object[] { null, null }));

            LoginWindow.WaitFor(() => LoginWindow.ChromeCalls().Length == 2, "the browser again");
            Assert.Equal(LoginWindow.ChromeCalls()[0], LoginWindow.ChromeCalls()[1]);
        }

        [Fact]
        public void DesktopStartRunsBrowserWithSavedArguments()
        {
            // Clears the browser log first; Main is private and is invoked by reflection, and its
            // desktop path needs no window.
            LoginWindow.ClearChromeCalls();
            Properties.Settings.Default.chrome_args = "--proxy-server=localhost:18080 http://start.example/start?name=desk";
            Properties.Settings.Default.Save();

            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new[] { "desktop" } });

            LoginWindow.WaitFor(() => LoginWindow.ChromeCalls().Length == 1, "the browser");
            Assert.Equal(Properties.Settings.Default.chrome_args, LoginWindow.ChromeCalls()[0]);
        }
    }
}
