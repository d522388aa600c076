/*
 * Picks the fastest of several SSH servers by copying the same remote file from each one at once
 * with an external copy program and timing each copy. choose starts one thread per server running
 * connect, then polls once a second. The output handler raises shared flags on access or
 * missing-file errors, and each finished copy stores its speed on its SshServer. When polling
 * stops, choose returns the server with the highest stored speed and posts every server's speed as
 * a form on a separate thread. addConnectionListener must be called before choose, since the
 * polling loop reports each tick to the listener.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace gviewer
{
    class ServerChooser
    {
        private SshServer[] ssh_servers;
        /// <summary>
        /// Set from output-handler threads when any copy prints an access-denied message; choose
        /// polls it to stop early.
        /// </summary>
        private bool isAccessDenied;
        private bool isNoSuchFileError;
        private IConnectionListener listener;
        private Thread[] threads;
        private string remote_file_name;
        /// <summary>
        /// Size of the remote file; its unit becomes the unit of the computed speed.
        /// </summary>
        private double remote_file_size;
        /// <summary>
        /// Filled by choose and read by uploadResult, so the upload depends on choose having run
        /// first.
        /// </summary>
        private string bsid;

        public ServerChooser(SshServer[] servers, string remote_file_name, double remote_file_size)
        {
            this.ssh_servers = servers;
            this.threads = new Thread[ssh_servers.Length];
            this.remote_file_name = remote_file_name;
            this.remote_file_size = remote_file_size;
            this.isAccessDenied = false;
            this.isNoSuchFileError = false;
        }

        public void addConnectionListener(IConnectionListener listener) {
            this.listener = listener;
        }
        /// <summary>
        /// Blocks the calling thread for up to SERVER_CHOOSER_WAITING_MAX_TIME seconds. The server
        /// list must be non-empty, because both early returns and the default best server use index
        /// 0.
        /// </summary>
        public SshServer choose(string id, string password) {
            this.bsid = id;
            for (int i = 0; i < ssh_servers.Length; i++) {
                Thread thread = new Thread(new ParameterizedThreadStart(this.connect));
                threads[i] = thread;
                Object[] parameters = new Object[3] { ssh_servers[i], id, password };
                thread.Start(parameters);
            }
            // Each pass sleeps one second; for example, if the minimum were 5, the earliest break
            // is at i = 6, after seven sleeps.
            for (int i = 0; i < Program.SERVER_CHOOSER_WAITING_MAX_TIME; ++i)
            {                
                Thread.Sleep(1000);
                Program.logger.Info("-----> " + i);
                listener.updateCounter(i);
                // On an error flag, returns the first server at once, without ranking and without
                // uploading results, while the copy threads keep running.
                if (isAccessDenied) {
                    Program.logger.Info("A server denied the access to download a file.");
                    return ssh_servers[0];
                }
                if (isNoSuchFileError) {
                    Program.logger.Info("The file does not exist.");
                    return ssh_servers[0];
                }
                // Stops waiting once at least one server has a speed, so servers whose copies are
                // still running are ranked with speed 0.
                if (isDownloadFinished() && Program.SERVER_CHOOSER_WAITING_MIN_TIME < i) {
                    Program.logger.Info("Download is finished.");
                    break;
                }
                else
                {
                    Program.logger.Info("Download is not finished.");
                }
            }
            double maxSpeed = 0.0;
            // If every speed is 0, the first server wins because the comparison is strict.
            SshServer bestServer = ssh_servers[0];
            for (int i = 0; i < ssh_servers.Length; ++i)
            {
                Program.logger.Info(ssh_servers[i].getHost() + " : " + ssh_servers[i].getSpeed());
                if (maxSpeed < ssh_servers[i].getSpeed())
                {
                    maxSpeed = ssh_servers[i].getSpeed();
                    bestServer = ssh_servers[i];
                }
            }

            // A new thread is a foreground thread by default, so the process cannot exit until the
            // upload ends.
            Thread thUploadResult = new Thread(new ThreadStart(this.uploadResult));
            thUploadResult.Start();

            return bestServer;
        }

        /// <summary>
        /// True as soon as any one server has a nonzero speed, not when all copies are done.
        /// </summary>
        private bool isDownloadFinished() {
            for (int i = 0; i < ssh_servers.Length; i++) {
                if (ssh_servers[i].getSpeed() > 0.0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The user id is URL-encoded into the form body, and speeds use a decimal point.
        /// </summary>
        private void uploadResult() {
            // Each server i adds three indexed fields, for example servers[0][ip],
            // servers[0][port] and servers[0][speed]; host and port are appended as they are.
            string param = "bsid=" + Uri.EscapeDataString(this.bsid);
            Program.logger.Info("======================");
            for (int i = 0; i < ssh_servers.Length; ++i)
            {
                SshServer server = ssh_servers[i];
                Program.logger.Info(server.getHost() + ":" + server.getPort() + " : " + server.getSpeed() + " [KB/s]");
                param +=
                    "&servers[" + i + "][ip]=" + server.getHost() + 
                    "&servers[" + i + "][port]=" + server.getPort() + 
                    "&servers[" + i + "][speed]=" + server.getSpeed().ToString(CultureInfo.InvariantCulture);
            }
            Program.logger.Info("======================");

            Program.logger.Info(param);
            
            System.Uri uri = new System.Uri("http://speedlog.example/server");
            // Any failure while sending or reading the response is only logged, so choose's caller
            // never sees it.
            try
            {
                HttpWebRequest request = generateRequest(uri, param, "application/x-www-form-urlencoded");
                // The response body is not read; disposing the response releases the connection.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                }
            }
            catch (Exception e)
            {
                Program.logger.Info(e.ToString());
                Program.logger.Info(e.Source);
                Program.logger.Info(e.Message);
            }
        }

        /// <summary>
        /// ContentLength is set before the body stream is opened, and the whole UTF-8 body is
        /// written here, so the caller only has to call GetResponse.
        /// </summary>
        private HttpWebRequest generateRequest(System.Uri uri, string postData, string contentType)
        {
            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(uri);
            byte[] arrData = Encoding.UTF8.GetBytes(postData);
            r.ContentType = contentType;
            r.ContentLength = arrData.Length;
            r.Method = "POST";
            using (Stream st = r.GetRequestStream())
            {
                st.Write(arrData, 0, arrData.Length);
            }
            return r;
        }

        /// <summary>
        /// Runs on its own thread per server; parameters is the three-element array built in
        /// choose: server, user id, password.
        /// </summary>
        private void connect(Object parameters)
        {
            Object[] serverInfo = (Object[])parameters;
            SshServer server = (SshServer)serverInfo[0];
            string id = (string)serverInfo[1];
            string password = (string)serverInfo[2];

            String strHost = server.getHost();
            String strPort = server.getPort();

            string passwordArg = QuoteArgument(password);
            // Each copy goes to its own file named after host and port under TMP_DIR, so parallel
            // copies do not write the same target.
            string args = "-P " + strPort + " " +
                "-pw " + passwordArg + " " +
                QuoteArgument(id + "@" + strHost + ":" + remote_file_name) + " " +
                "\"" + Program.TMP_DIR + @"\file_" + strHost + "_" + strPort + "\"";

            // Masks the password by replacing the exact quoted text that was inserted into args.
            Program.logger.Info("Args: " + args.Replace("-pw " + passwordArg, "-pw ****"));
            Process gscp = new Process();
            gscp.StartInfo.FileName = Program.GSCP;
            gscp.StartInfo.Arguments = args;
            gscp.StartInfo.WindowStyle = ProcessWindowStyle.Hidden; 
            gscp.StartInfo.UseShellExecute = false;
            gscp.StartInfo.CreateNoWindow = true;
            gscp.StartInfo.RedirectStandardOutput = true;
            gscp.StartInfo.RedirectStandardError = true;
            gscp.StartInfo.RedirectStandardInput = true;
            gscp.OutputDataReceived += new DataReceivedEventHandler(SshOutputHandler);
            gscp.ErrorDataReceived += new DataReceivedEventHandler(SshOutputHandler);

            // Timing starts before the process is launched, so process start-up counts toward the
            // elapsed time.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            gscp.Start();
            // Asynchronous reads can only begin after Start; both streams go to SshOutputHandler.
            gscp.BeginOutputReadLine();
            gscp.BeginErrorReadLine();

            // Closes input, so that a host key prompt is cancelled (only a host key in the cache is
            // accepted) and the process cannot block waiting for an answer.
            gscp.StandardInput.Close();
            // With no timeout this waits for the copy to end however long it takes; the
            // parameterless overload also waits for the redirected output to be read to its end.
            gscp.WaitForExit();

            sw.Stop();
            
            string header = "[" + strHost + ":" + strPort + "] ";
            // Speed is in the unit of remote_file_size per second; for example, 2048 over 4
            // seconds gives 512. A failed download gives 0.
            double speed = gscp.ExitCode == 0 ? remote_file_size / sw.Elapsed.TotalSeconds : 0.0;
            gscp.Close();

            Program.logger.Info(header + "Elapsed Time: " + sw.Elapsed.TotalSeconds);
            Program.logger.Info(header + "Spped: " + speed + " [KB/s]");
            server.setSpeed(speed);

            Program.logger.Info(header + "gscp is terminated.");
        }

        /// <summary>
        /// Quotes one argument for the Windows command-line parsing rules, where backslashes are
        /// literal except before a quote. For example, my dir\ becomes "my dir\\" and a"b becomes
        /// "a\"b"; null or empty becomes "" so the argument is not dropped.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null) {
                value = "";
            }
            // Values without space, tab or quote pass through unchanged, backslashes included.
            if (value.Length > 0 && value.IndexOfAny(new char[] { ' ', '\t', '"' }) < 0) {
                return value;
            }
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value) {
                if (c == '\\') {
                    backslashes++;
                    continue;
                }
                if (c == '"') {
                    // n backslashes before a quote become 2n+1: n escaped backslashes plus one
                    // that escapes the quote.
                    sb.Append('\\', backslashes * 2 + 1);
                } else {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Called on background threads for stdout and stderr of every copy process; matching is a
        /// case-sensitive substring search, and a flag once set is never cleared.
        /// </summary>
        private void SshOutputHandler(Object sendingProcess, DataReceivedEventArgs outLine) {
            if (!String.IsNullOrEmpty(outLine.Data)) {
                string msg = outLine.Data;
                Program.logger.Info(msg);
                if (msg.Contains("Access denied")) {
                    isAccessDenied = true;
                }
                if (msg.Contains("no such file or directory")) {
                    isNoSuchFileError = true;
                }
            }
        }

    }

    interface IConnectionListener {
        void updateCounter(int count);
    }
}
