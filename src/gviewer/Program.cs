/*
 * Holds the program's fixed settings (version, configuration and start page addresses, fallback
 * SSH servers, ports, retry limits, paths to the bundled browser and copy tool) and its entry
 * point. The entry point either starts only the browser or runs the login form.
 */
using System;
using System.IO;
using System.Windows.Forms;

[assembly: log4net.Config.XmlConfigurator()]

namespace gviewer
{
    static class Program
    {
        /// <summary>
        /// Shared logger. The assembly-level XmlConfigurator attribute makes log4net take its setup
        /// from the application's config file.
        /// </summary>
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(Program));

        public const string VERSION = "1.0";
        public const string CERT_SERVER = "localhost";
        public const string CERT_API_VERSION = "1";
        public const string PROXY_PAC_URL = "http://localhost/proxy.pac";
        public const string START_PAGE_URL = "http://start.example/start";
        /// <summary>
        /// Used when the configuration server cannot be reached; the fallback test expects the
        /// first tunnel attempt on the first entry's port.
        /// </summary>
        public static readonly SshServer[] DEFAULT_SSH_SERVERS = { new SshServer("localhost", "22"), new SshServer("localhost", "2222") };
        /// <summary>
        /// The tunnel is opened as -L FORWARD_PORT:localhost:PROXY_PORT, and without a PAC file the
        /// browser gets --proxy-server=localhost:FORWARD_PORT.
        /// </summary>
        public const int FORWARD_PORT = 18080;
        public const int PROXY_PORT = 8888;
        /// <summary>
        /// After a lost tunnel, the tests expect 1 + MAX_CONNECTION_RETRY ssh calls before the
        /// tray's Connect item is enabled.
        /// </summary>
        public const int MAX_CONNECTION_RETRY = 5;
        public const int RETRY_INTERVAL = 5000;

        public const string REMOTE_FILE = "speedtest.dat";
        public const double REMOTE_FILE_SIZE = 1024;
        public const int SERVER_CHOOSER_WAITING_MAX_TIME = 30;
        public const int SERVER_CHOOSER_WAITING_MIN_TIME = 3;
        public static readonly string TMP_DIR = Path.GetTempPath();

        public static readonly string CHROME = Path.Combine(Application.StartupPath, "chrome", "chrome.exe");
        public static readonly string GSCP = Path.Combine(Application.StartupPath, "bin", "gscp.exe");

        public const string GATEWAY_USER = "gateway";
        public const string GATEWAY_BASE_KEY = "tormelor";

        [STAThread]
        static void Main(string[] args)
        {
            // With "desktop" as first argument, only the browser is started with the saved
            // arguments, and no window or message loop runs.
            if (args.Length > 0 && args[0] == "desktop")
            {
                Form1.startChromeFromDesktop();
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
