/*
 * Runs the external gcon SSH client as a hidden child process that opens a dynamic SOCKS forward
 * on Program.FORWARD_PORT, either directly or through a gateway given as a proxy command. connect
 * replaces any running child under a lock it shares with terminate. It then reads the child's
 * output asynchronously and turns matching lines and the process exit into listener calls, so the
 * listener must be set before connect. cleanup kills leftover gcon processes whose path equals
 * Program.GCON.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace TormeLor
{
    class ConnectionManager
    {
        public static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string userId;
        private string password;
        /// <summary>
        /// Set at the start of each connect, so getCurrentServer returns it even if that connection
        /// fails.
        /// </summary>
        private SshServer currentServer;
        private Process task;
        private IConnectionListener listener;
        private Object syncObject = new Object();

        public ConnectionManager(string userId, string password) {
            this.userId = userId;
            this.password = password;
        }
        
        public void setConnectionListener(IConnectionListener l) {
            this.listener = l;
        }

        public SshServer getCurrentServer() {
            return this.currentServer;
        }

        public void terminate() {
            lock (syncObject) {
                // Only a started, still-running child is killed, and an exception from Kill is
                // logged. The Exited handler stays attached, so the listener still gets
                // sshDisconnected.
                if (task != null && !task.HasExited) {
                    try {
                        task.Kill();
                    } catch (Exception e) {
                        logger.Info(e.ToString());
                    }
                }
            }
        }

        public void cleanup() {
            Process[] gcon_processes = Process.GetProcessesByName("gcon");

            foreach (Process p in gcon_processes) {                    
                try{
                    // Reading MainModule can throw for some processes, and the catch moves the
                    // loop on to the next one.
                    string processPath = p.MainModule.FileName;                    
                    logger.Info(processPath);
                    if (p.MainModule.FileName == Program.GCON)
                    {
                        logger.Info(processPath + " is terminated.");
                        p.Kill();                        
                    }
                }
                catch(Exception e){
                    logger.Info(e.ToString());
                }
            }
        }

        public void connect(SshServer server)
        {
            lock (syncObject)            
            {
                currentServer = server;
                
                string host = server.host;
                string port = server.port;

                if (task != null && !task.HasExited)
                {
                    // Handlers are detached before the kill so the old child's exit and output do
                    // not reach the listener as the new connection's.
                    task.Exited -= Task_Exited;
                    task.OutputDataReceived -= SshOutputHandler;
                    task.ErrorDataReceived -= SshOutputHandler;

                    try
                    {
                        task.Kill();
                    }
                    catch (Exception e)
                    {
                        logger.Info(e.ToString());
                    }
                }
                
                string arguments = "";

                // Quoted once so the same text can be found and masked in the log line.
                string quotedPassword = QuoteArgument(this.password);

                if (server.gateway == null)
                {
                    arguments = "-C -P " + QuoteArgument(port) + " -D " + Program.FORWARD_PORT + " -l " + QuoteArgument(this.userId) + " -pw " + quotedPassword + " " + QuoteArgument(host);                    
                    logger.Info("Args: " + arguments.Replace(" -pw " + quotedPassword + " ", " -pw *** "));
                }
                else
                {
                    BSGateway g = server.gateway;
                    // A second gcon reaches the target through the gateway with -nc, with %host
                    // and %port passed through unchanged. The whole command is then quoted again
                    // as one argument.
                    string proxycmd = String.Format("{0} -P {1} -pw {2} {3} -nc %host:%port","gcon.exe", QuoteArgument(g.port), QuoteArgument(g.password), QuoteArgument(g.user + "@" + g.host));

                    arguments = String.Format("-C -P {0} -D {1} -pw {2} {3}  -proxycmd {4}", QuoteArgument(port), Program.FORWARD_PORT, quotedPassword, QuoteArgument(this.userId + "@" + host), QuoteArgument(proxycmd));
                    // The client password and the gateway user and password are all replaced by
                    // *** before logging.
                    logger.Info("Args: " + arguments.Replace(" -pw " + quotedPassword + " ", " -pw *** ").Replace(g.user, "***").Replace(g.password, "***"));
                }

                task = new Process();
                task.StartInfo.FileName = Program.GCON;
                task.StartInfo.Arguments = arguments;

                task.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                task.StartInfo.UseShellExecute = false;
                task.StartInfo.CreateNoWindow = true;
                task.StartInfo.RedirectStandardOutput = true;
                task.StartInfo.RedirectStandardError = true;
                task.StartInfo.RedirectStandardInput = true;
                // Handlers and EnableRaisingEvents are set before Start, while the asynchronous
                // reads can only begin after Start.
                task.OutputDataReceived += new DataReceivedEventHandler(SshOutputHandler);
                task.ErrorDataReceived += new DataReceivedEventHandler(SshOutputHandler);
                task.EnableRaisingEvents = true;
                task.Exited += new EventHandler(Task_Exited);
                task.Start();
                task.BeginOutputReadLine();
                task.BeginErrorReadLine();
                logger.Info("Connecting to "+host+" ...");
                
                // Closed input cancels a host key prompt: only a host key in plink's cache is accepted.
                task.StandardInput.Close();
            }
        }

        /// <summary>
        /// Quotes by the Windows command-line rules. Text with no whitespace or quote passes
        /// unchanged, null or empty becomes two quotes, and backslashes are doubled only before a
        /// quote or the closing quote. For example, x y\ becomes "x y\\" and a"b becomes "a\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
                return value;

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                // Backslashes are counted rather than written, since how many to emit depends on
                // what follows.
                if (c == '\\') { backslashes++; continue; }
                if (c == '"') { sb.Append('\\', backslashes * 2 + 1); }
                else { sb.Append('\\', backslashes); }
                sb.Append(c);
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        void Task_Exited(object sender, EventArgs e)
        {
            this.listener.sshDisconnected();
        }


        void SshOutputHandler(object sendingProcess, DataReceivedEventArgs outLine)
        {

            // A null Data marks the end of the stream, and blank lines are ignored.
            if (string.IsNullOrEmpty(outLine.Data))
                return;

            string output = outLine.Data;                        
            logger.Info(output);

            // A line containing TormeLor counts as connected, and the checks are independent, so
            // one line could raise both callbacks.
            if (output.Contains("TormeLor")) {
                this.listener.sshConnected();
            }

            if (output.Contains("Access denied")) {
                this.listener.sshLoginFailed();
            }
        }
    }
}
