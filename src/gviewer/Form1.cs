/*
 * A login window that turns a user id and password into a tunnelled browser session. A login first
 * fetches an XML configuration with the credentials (initServerInfo), which fills ssh_servers, the
 * auth code and the remote-file settings; only then may startSsh run. startSsh launches
 * bin\gcon.exe with a port forward, and SshOutputHandler reads its output: "Last login" leads to
 * sshConnected, which starts the browser once and hides the form in the tray, while "Access
 * denied" leads to sshConnectionFailed. checkSsh waits on each process and, from the shared fields
 * current_server, isFirstConnection, isConnectionDenied and retry, decides whether to try the next
 * server, retry the same one or give up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace gviewer
{
    public partial class Form1 : Form, IConnectionListener
    {
        /// <summary>
        /// Parameterless delegate type, used to pass anonymous methods to Control.Invoke.
        /// </summary>
        private delegate void Del();
        /// <summary>
        /// Static, because the static startChrome puts it in the start page query string.
        /// </summary>
        private static string id = "";
        /// <summary>
        /// Set from the configuration XML in initServerInfo and read by the static startChrome.
        /// </summary>
        private static string authCode = "";
        /// <summary>
        /// Id of the latest gcon process; 0 until startSsh first runs, which killSsh treats as
        /// nothing to kill.
        /// </summary>
        private int sshProcessId;
        private string password;
        /// <summary>
        /// True until the first "Last login" line; while true, checkSsh moves on to the next
        /// server, and afterwards it retries the current one.
        /// </summary>
        private bool isFirstConnection = true;
        /// <summary>
        /// Set once the browser has been launched, so that reconnections do not launch it again.
        /// </summary>
        private bool isAlreadyStarted;

        /// <summary>
        /// Reconnection attempts since the last successful connection or manual Connect; checkSsh
        /// compares it with Program.MAX_CONNECTION_RETRY.
        /// </summary>
        private int retry;
        /// <summary>
        /// Set by an "Access denied" line so that the following process exit stops the server
        /// failover instead of trying the next host.
        /// </summary>
        private bool isConnectionDenied = false;
        private SshServer[] ssh_servers;
        /// <summary>
        /// Index into ssh_servers used by startSsh; it is left on the server that connected, so
        /// reconnections reuse that host.
        /// </summary>
        private int current_server;
        private bool user_auto_server_selection;
        private string remote_file_name=Program.REMOTE_FILE;
        private double remote_file_size=Program.REMOTE_FILE_SIZE;
        /// <summary>
        /// Both icons are loaded from paths relative to the current directory when the class is
        /// first used.
        /// </summary>
        private static Icon onlineIcon= new Icon(@"icons\TormeLor2.ico");
        private static Icon offlineIcon = new Icon(@"icons\TormeLor2Disconnected.ico");

        public Form1()
        {
            InitializeComponent();

            // The browser's profile folders are prepared before any login.
            createLocalStateFileForChromium();
            this.Text = this.Text + " v" + Program.VERSION;
            notifyIcon1.Visible = false;

            // An empty saved login means nothing was stored, or the user last logged in with the
            // save box unchecked.
            if (TormeLor.Properties.Settings.Default.login != "")
            {
                txtId.Text = TormeLor.Properties.Settings.Default.login;
                // The stored value is normally DPAPI-protected Base64; unprotectPassword returns
                // it unchanged when it cannot be decrypted.
                txtPassword.Text = unprotectPassword(TormeLor.Properties.Settings.Default.password);
                cbSaveLoginInfo.Checked = true;
            }
        }

        /// <summary>
        /// Ensures that the Chromium and Chromium\User Data folders exist under the local
        /// application data folder. On OS version 5.1 that folder is built from USERPROFILE,
        /// because LOCALAPPDATA is read only on other versions.
        /// </summary>
        private void createLocalStateFileForChromium()
        {
            string localappdata;
            OperatingSystem os = Environment.OSVersion;
            if (os.Version.Major == 5 && os.Version.Minor == 1)
            {
                localappdata = Environment.GetEnvironmentVariable("userprofile") + @"\Local Settings\Application Data";
                Program.logger.Info("OS is Windows XP.");
            }
            else
            {
                localappdata = Environment.GetEnvironmentVariable("localappdata");
            }


            string chromeConfigDir = localappdata + @"\Chromium";
            if (!Directory.Exists(chromeConfigDir))
            {
                Directory.CreateDirectory(chromeConfigDir);
            }

            string userDataConfigDir = chromeConfigDir + @"\User Data";
            if (!Directory.Exists(userDataConfigDir))
            {
                Directory.CreateDirectory(userDataConfigDir);
            }

        }

        /// <summary>
        /// Downloads and parses the per-user XML configuration. Any web, XML or query failure falls
        /// back to Program.DEFAULT_SSH_SERVERS, as does an XML document that lists no server
        /// elements.
        /// </summary>
        private void initServerInfo(string id, string password)
        {
            // Credentials and versions are URL-escaped, so a password such as "a&b" arrives as one
            // pw value ("a%26b").
            string config_file_url = "http://" + Program.CERT_SERVER + "/?name=" + Uri.EscapeDataString(id)
                    + "&ver=" + Program.CERT_API_VERSION
                    + "&pw=" + Uri.EscapeDataString(password)
                    + "&client=" + Program.VERSION;
            // Masks the password for logging; the match needs the trailing "&", which "&client="
            // always supplies.
            string logged_url = config_file_url.Replace("&pw=" + Uri.EscapeDataString(password) + "&", "&pw=********&");

            Program.logger.Info("Requesting configuration from " + logged_url);


            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // A document containing a DTD throws XmlException and so takes the fallback path.
                settings.DtdProcessing = DtdProcessing.Prohibit;

                XDocument xml;
                using (XmlReader reader = XmlReader.Create(config_file_url, settings))
                {
                    xml = XDocument.Load(reader);
                }
                Program.logger.Info(xml.ToString());

                // Single() throws InvalidOperationException unless exactly one user element
                // exists; that is caught below and triggers the default servers.
                var autoServerSelection = (from p in xml.Descendants()
                                           where p.NodeType == XmlNodeType.Element && p.Name == "user"
                                           select (string)p.Attribute("autoServerSelection")).Single();
                // Only the exact string "true" enables automatic selection; a missing attribute
                // leaves the flag as it was.
                if (autoServerSelection == "true") user_auto_server_selection = true;

                var remoteFileName = (from p in xml.Descendants()
                                      where p.NodeType == XmlNodeType.Element && p.Name == "user"
                                      select (string)p.Attribute("remoteFileName")).Single();
                // A missing attribute keeps the previous value, initially Program.REMOTE_FILE.
                if (remoteFileName != null) remote_file_name = remoteFileName;

                var remoteFileSize = (from p in xml.Descendants()
                                      where p.NodeType == XmlNodeType.Element && p.Name == "user"
                                      select (string)p.Attribute("remoteFileSize")).Single();
                // Parsed with the invariant culture, so "1.5" means 1.5 whatever the user's
                // locale.
                if (remoteFileSize != null) remote_file_size = Double.Parse(remoteFileSize, CultureInfo.InvariantCulture);

                // Taken from the single name element; with none or several, Single() throws and
                // the default servers are used.
                authCode = (from p in xml.Descendants()
                            where p.NodeType == XmlNodeType.Element && p.Name == "name"
                            select (string)p.Attribute("authCode")).Single();

                Program.logger.Info("authCode: "+ authCode);


                // Every server element in the document, in document order, which is also the order
                // startSsh tries them.
                IEnumerable<XElement> data = from e in xml.Descendants() where
                    e.NodeType == XmlNodeType.Element && e.Name == "server" select e;

                ArrayList list = new ArrayList();

                foreach (XElement serverElem in data)
                {
                    string host = (string)serverElem.Attribute("host");
                    string port = (string)serverElem.Attribute("port");

                    list.Add(new SshServer(host, port));
                    Program.logger.Info("host: "+host+", port: "+port);
                }
                // Anything assigned above the point of failure keeps its new value even when the
                // catch sets the default servers.
                ssh_servers = (SshServer[])list.ToArray(typeof(SshServer));

                if (ssh_servers.Length == 0) {
                    Program.logger.Info("XML does not contain server info. Set default servers.");
                    ssh_servers = Program.DEFAULT_SSH_SERVERS;
                }
            }
            catch (Exception e) when (e is WebException || e is XmlException || e is InvalidOperationException)
            {
                Program.logger.Info("Can not access or read " + logged_url + ". Use the default server and port.");
                ssh_servers = Program.DEFAULT_SSH_SERVERS;
                Program.logger.Info(e);
            }
        }

        /// <summary>
        /// Saves or clears the stored login, loads the server configuration on the UI thread, then
        /// starts the tunnel either at once or after automatic server selection.
        /// </summary>
        private void btnLogin_Click_1(object sender, EventArgs e)
        {
            btnLogin.Text = "Connecting...";
            btnLogin.Enabled = false;

            id = txtId.Text.Trim();
            password = txtPassword.Text;

            // Unchecking the box erases earlier saved credentials as well as skipping the save.
            if (cbSaveLoginInfo.Checked)
            {
                TormeLor.Properties.Settings.Default.login = id;
                TormeLor.Properties.Settings.Default.password = protectPassword(password);
                TormeLor.Properties.Settings.Default.Save();
            }
            else
            {
                TormeLor.Properties.Settings.Default.login = "";
                TormeLor.Properties.Settings.Default.password = "";
                TormeLor.Properties.Settings.Default.Save();
            }

            // Must run before startSsh because it fills ssh_servers.
            initServerInfo(id, password);

            if (user_auto_server_selection)
            {
                btnLogin.Text = "Selecting a server...";
                // The selection runs off the UI thread, so that the button can show its count.
                new Thread(delegate ()
                {
                    ServerChooser chooser = new ServerChooser(ssh_servers, remote_file_name, remote_file_size);
                    // The chooser reports progress back through updateCounter.
                    chooser.addConnectionListener(this);
                    SshServer choosedServer = chooser.choose(id, password);
                    Program.logger.Info("Choosed server is: " + choosedServer.getHost() + ":" + choosedServer.getPort());
                    // A copy, so that the chooser still posts the speeds of the servers it measured.
                    ssh_servers = (SshServer[])ssh_servers.Clone();
                    // current_server is 0 here after a first login or a failed round, so the
                    // chosen host is tried first and the rest of the list from index 1 remains as
                    // failover.
                    ssh_servers[0] = choosedServer;
                    startSsh();
                }).Start();
                // startSsh has already been called on the worker thread, so returning avoids
                // starting a second tunnel.
                return;
            }
            startSsh();
        }

        /// <summary>
        /// Listener callback from ServerChooser, which may call it from a worker thread.
        /// </summary>
        public void updateCounter(int count)
        {
            // Invoke runs on a new thread, so the caller never blocks waiting for the UI thread.
            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    this.btnLogin.Text = "Count: " + count;
                });
            }).Start();
        }

        private void setStartFlag(bool b)
        {
            lock (this) {
                isAlreadyStarted = b;
            }
        }

        /// <summary>
        /// Launches gcon for ssh_servers[current_server] with compression and a local forward from
        /// Program.FORWARD_PORT to Program.PROXY_PORT on the server host itself, wires its output
        /// to SshOutputHandler, and hands the process to a checkSsh thread.
        /// </summary>
        private void startSsh()
        {
            string host = ssh_servers[current_server].getHost();
            string port = ssh_servers[current_server].getPort();

            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    this.btnLogin.Text = "Connecting...";
                });
            }).Start();

            string gcon = "bin\\gcon.exe";

            // For host h, port 22 and id u the result reads -C -P 22 -L FORWARD_PORT:h:PROXY_PORT
            // -l "u" -pw "..." h.
            string param = "-C -P " + port + " -L " + Program.FORWARD_PORT + ":" + host + ":" + Program.PROXY_PORT
                + " -l " + quoteArgument(id) + " -pw " + quoteArgument(password) + " " + host;
            
            Process ps = new Process();
            ps.StartInfo.FileName = gcon;
            ps.StartInfo.Arguments = param;

            ps.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            ps.StartInfo.UseShellExecute = false;
            ps.StartInfo.CreateNoWindow = true;

            ps.StartInfo.RedirectStandardOutput = true;
            ps.StartInfo.RedirectStandardError = true;
            ps.StartInfo.RedirectStandardInput = true;

            // Standard output and standard error feed the same handler, so the marker strings are
            // recognised on either stream.
            ps.OutputDataReceived += SshOutputHandler;
            ps.ErrorDataReceived += SshOutputHandler;

            ps.Start();
            // Asynchronous reading can only begin after Start; the handlers then run on thread
            // pool threads.
            ps.BeginOutputReadLine();
            ps.BeginErrorReadLine();

            sshProcessId = ps.Id;

            Program.logger.Info("Connecting to " + host);
            // Masks the password by replacing its quoted form.
            Program.logger.Info(gcon + " " + param.Replace(" -pw " + quoteArgument(password) + " ", " -pw ******** "));
            Program.logger.Info("plink processid: " + sshProcessId);

            Thread t = new Thread(new ParameterizedThreadStart(checkSsh));
            // checkSsh blocks in WaitForExit, so it needs its own thread.
            t.Start(ps);

            // Closed input cancels a host key prompt: only a host key in plink's cache is accepted.
            ps.StandardInput.Close();
        }

        /// <summary>
        /// Quotes one argument using the Windows command-line parsing rules: backslashes before a
        /// quote are doubled and the quote is escaped, and trailing backslashes are doubled before
        /// the closing quote. For example a\"b becomes "a\\\"b" and c:\d\ becomes "c:\d\\"; null
        /// gives "".
        /// </summary>
        private static string quoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\') { backslashes++; continue; }
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        // The saved password is encrypted for the current user; one saved as plain text by an
        // earlier version is read as it is.
        private static string protectPassword(string password)
        {
            // DPAPI output is binary, so it is stored in the string setting as Base64.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        private static string unprotectPassword(string saved)
        {
            try
            {
                // Text that is not Base64 throws FormatException; Base64 that is not valid DPAPI
                // data throws CryptographicException.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(saved), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is FormatException || e is CryptographicException)
            {
                return saved;
            }
        }

        /// <summary>
        /// Runs on a dedicated thread per process and decides what happens after gcon exits. Before
        /// any success it fails over along ssh_servers: with three servers it tries 0, then 1, then
        /// 2, then resets to 0 and reports failure. After a success it restarts the same host,
        /// immediately for retries 1 to 3, after Program.RETRY_INTERVAL from the fourth, and stops
        /// after Program.MAX_CONNECTION_RETRY by enabling the Connect menu.
        /// </summary>
        private void checkSsh(object p)
        {
            Process ps = (Process)p;
            ps.WaitForExit();

            Program.logger.Info("SSH is exited.");
            setNotifyIcon(false);

            if (isFirstConnection)
            {
                if (isConnectionDenied)
                {
                    // The login form was already restored by sshConnectionFailed, so a denial ends
                    // the attempt without trying other servers.
                    current_server = 0;
                    isConnectionDenied = false;
                    return;
                }
                current_server++;

                if (ssh_servers.Length > current_server)
                {
                    Program.logger.Info("Try to connect to another server: " + ssh_servers[current_server].getHost());
                    startSsh();
                }
                else
                { 
                    Program.logger.Info("There is no server to connect.");
                    current_server = 0;
                    restoreLoginForm();
                    MessageBox.Show("Connection failed. Can not access the server.", "Connection Failed");
                }
            }
            else
            { 
                retry++;
                if (retry > Program.MAX_CONNECTION_RETRY)
                {
                    enableConnectionMenu();
                    return;
                }
                if (retry > 3)
                    Thread.Sleep(Program.RETRY_INTERVAL);

                startSsh();
            }

        }

        /// <summary>
        /// Swaps the tray icon between online and offline; the UI update is posted from a new
        /// thread so that worker callers do not block.
        /// </summary>
        private void setNotifyIcon(bool status)
        {
            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    if (!status)
                    {
                        this.notifyIcon1.Icon = offlineIcon;
                    }
                    else
                    { 
                        this.notifyIcon1.Icon = onlineIcon;
                    }
                });
            }).Start();

        }

        /// <summary>
        /// Lets the user restart the tunnel by hand once automatic retries are used up.
        /// </summary>
        private void enableConnectionMenu()
        {
            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    this.connectToolStripMenuItem.Enabled=true;
                });
            }).Start();

        }

        /// <summary>
        /// Static so that startChromeFromDesktop's class can share it, and it relies on the static
        /// id and authCode. It uses the PAC URL when it is reachable, and otherwise a fixed proxy
        /// on the forwarded local port.
        /// </summary>
        public static void startChrome()
        {
            string proxy;
            if (isProxyPacFileAccessible())
            {
                Program.logger.Info("proxy pac file can be accessible. Use proxy pac.");
                proxy = "--proxy-pac-url=" + Program.PROXY_PAC_URL;
            }
            else
            {
                Program.logger.Info("proxy pac file can not be accessible. Do not use proxy pac.");
                proxy = "--proxy-server=localhost:" + Program.FORWARD_PORT; 
            }

            string args = proxy
                + " " + Program.START_PAGE_URL
                +"?name="+ Uri.EscapeDataString(id)
                +"&auth="+ Uri.EscapeDataString(authCode)
				+ "&ver=" + Program.VERSION;

            // Saved so that startChromeFromDesktop can relaunch with the same arguments without
            // checking the PAC file again.
            TormeLor.Properties.Settings.Default.chrome_args = args;
            TormeLor.Properties.Settings.Default.Save();

            Program.logger.Info(Program.CHROME + " " + args);
            Process.Start(Program.CHROME, args);
        }
        
        /// <summary>
        /// Replays the last saved arguments; if none were ever saved, the browser gets whatever
        /// default the setting holds.
        /// </summary>
        public static void startChromeFromDesktop()
        {
            string args = TormeLor.Properties.Settings.Default.chrome_args;

            Program.logger.Info(Program.CHROME + " " + args);
            Process.Start(Program.CHROME, args);
        }

        /// <summary>
        /// True only for a 200 to 299 response; the body is read only so that it can be logged. A
        /// WebException, or any other status, gives false.
        /// </summary>
        private static bool isProxyPacFileAccessible()
        {

            var request = (HttpWebRequest)WebRequest.Create(Program.PROXY_PAC_URL);

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    int statusCode = (int)response.StatusCode;
                    if (statusCode >= 200 && statusCode <= 299)
                    {
                        // Get the stream associated with the response.
                        Stream receiveStream = response.GetResponseStream();

                        // Pipes the stream to a higher level stream reader with the required encoding format. 
                        using (var readStream = new StreamReader(receiveStream, Encoding.UTF8))
                        {
                            string proxy_body = readStream.ReadToEnd();
                            Program.logger.Info(proxy_body);
                        }
                        return true;
                    }
                }
            }
            catch (WebException e)
            {
                Program.logger.Info(e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Runs on an output-reading thread for each "Last login" line, including after every
        /// reconnection. It always clears the first-connection state and the retry count, but
        /// launches the browser and hides the form only once.
        /// </summary>
        private void sshConnected()
        {
            Program.logger.Info("sshConnected is invoked.");
            isFirstConnection = false;
            retry = 0;
            if (isAlreadyStarted)
            {
                return;
            }
            startChrome();
            setStartFlag(true);

            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    this.Visible = false;
                    notifyIcon1.Visible = true;
                });

            }).Start();
        }

        private void restoreLoginForm()
        {

            new Thread(delegate ()
            {
                this.Invoke((Del)delegate ()
                {
                    this.btnLogin.Text = "Login";
                    this.btnLogin.Enabled = true;
                });

            }).Start();
        }

        /// <summary>
        /// Restores the login button and, from the output thread, shows a blocking message box; the
        /// flag then tells checkSsh to stop failover when the process exits.
        /// </summary>
        private void sshConnectionFailed()
        {
            Program.logger.Info("sshConnectionFailed is invoked.");
            restoreLoginForm();
            MessageBox.Show("Login failed. Your ID or password are wrong.", "Login Failed");
            isConnectionDenied = true;
        }

        private void SshOutputHandler(object sendingProcess,
            DataReceivedEventArgs outLine)
        {
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                string line = outLine.Data;
                Program.logger.Info(line);

                // The two checks are independent, so a line containing both markers triggers both
                // paths.
                if (line.Contains("Last login"))
                {
                    setNotifyIcon(true);
                    sshConnected();
                }

                if (line.Contains("Access denied"))
                {
                    sshConnectionFailed();
                }
            }
        }

        /// <summary>
        /// Stops the browser, any gscp copy, then the tunnel, hides the tray icon and ends the
        /// process, worker threads included.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            killChrome();
            killScp();
            killSsh();
            notifyIcon1.Visible = false;
            Environment.Exit(0);
        }

        private void killChrome()
        {
            // Only processes whose main module path exactly equals Program.CHROME are killed;
            // others with the same name are left alone.
            Process[] processes = Process.GetProcessesByName("chrome");

            foreach (Process process in processes)
            {
                try
                {
                    string path = process.MainModule.FileName;
                    Program.logger.Info(path);

                    if (process.MainModule.FileName == Program.CHROME)
                    {
                        Program.logger.Info(path + " is terminated.");
                        process.Kill();
                    }
                }
                catch (Win32Exception e)
                {
                    Program.logger.Info(e);
                }
            }
        }

        /// <summary>
        /// Same matching rule as killChrome, applied to gscp processes and Program.GSCP.
        /// </summary>
        private void killScp()
        {
            Process[] processes = Process.GetProcessesByName("gscp");

            foreach (Process process in processes)
            {
                try
                {
                    string path = process.MainModule.FileName;
                    Program.logger.Info(path);

                    if (process.MainModule.FileName == Program.GSCP)
                    {
                        Program.logger.Info(path + " is terminated.");
                        process.Kill();
                    }
                }
                catch (Win32Exception e)
                {
                    Program.logger.Info(e);
                }
            }
        }

        /// <summary>
        /// GetProcessById throws ArgumentException once the process has exited, and that case is
        /// ignored.
        /// </summary>
        private void killSsh()
        {
            if (sshProcessId != 0)
            {
                try
                {
                    Process p = Process.GetProcessById(sshProcessId);
                    p.Kill();
                } catch (ArgumentException) { }
            }
        }

        /// <summary>
        /// Unlike Exit, this leaves any gscp processes running.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            killChrome();
            killSsh();
            notifyIcon1.Visible = false;
            Environment.Exit(0);
        }

        /// <summary>
        /// Each double-click checks the PAC file again and relaunches the browser with the current
        /// id and auth code.
        /// </summary>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            startChrome();
        }

        /// <summary>
        /// Gives a full new set of retries; isFirstConnection stays false, so later exits keep
        /// retrying this host instead of failing over.
        /// </summary>
        private void connectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            retry = 0;
            connectToolStripMenuItem.Enabled = false;
            startSsh();
        }
    }
}
