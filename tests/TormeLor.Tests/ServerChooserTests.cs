/*
 * Checks ServerChooser against fake copy programs selected by port, so each server's speed can be
 * set. A failed download must never count as the fastest: with a failure on the quick server, the
 * slow but working one is chosen. The second test also needs a failed speed-log POST to be caught
 * and logged rather than thrown.
 */
using System.Linq;
using log4net.Appender;
using log4net.Config;
using gviewer;
using Xunit;

namespace TormeLor.Tests
{
    public class ServerChooserTests
    {
        class Listener : IConnectionListener
        {
            /// <summary>
            /// Ignores the counter; the chooser only needs a listener to report to.
            /// </summary>
            public void updateCounter(int count) { }
        }

        [Theory]
        [InlineData("Access denied")]
        [InlineData("scp: speedtest.dat: no such file or directory")]
        public void FailedDownloadGivesTheFirstServer(string message)
        {
            // Port 2302 fails at once and 2301 succeeds after 3 seconds, so the first server must
            // still win.
            LoginWindow.Gscp("2301", "sleep 3");
            LoginWindow.Gscp("2302", "echo '" + message + "'");
            SshServer[] servers = { new SshServer("localhost", "2301"), new SshServer("localhost", "2302") };
            ServerChooser chooser = new ServerChooser(servers, Program.REMOTE_FILE, Program.REMOTE_FILE_SIZE);
            chooser.addConnectionListener(new Listener());

            Assert.Same(servers[0], chooser.choose("bob", "secret"));
        }

        [Theory]
        [InlineData("exit 1")]
        [InlineData("echo 'Store key in cache? (y/n, Return cancels connection, i for more info)'; [ \"$answer\" = y ] || exit 1")]
        public void FailedDownloadIsNotTheFastest(string behaviour)
        {
            LoginWindow.Gscp("2301", behaviour);
            LoginWindow.Gscp("2302", "sleep 1");
            SshServer[] servers = { new SshServer("localhost", "2301"), new SshServer("localhost", "2302") };
            ServerChooser chooser = new ServerChooser(servers, Program.REMOTE_FILE, Program.REMOTE_FILE_SIZE);
            chooser.addConnectionListener(new Listener());
            // Nothing serves the speed log here: its failed POST must be caught and logged, not end
            // the program (the test host ignores an exception that nothing catches).
            MemoryAppender log = new MemoryAppender();
            // Routes log4net events into memory so the test can look for the logged exception.
            BasicConfigurator.Configure(log);

            Assert.Same(servers[1], chooser.choose("bob", "secret"));
            // A server whose download failed keeps a speed of zero.
            Assert.Equal(0.0, servers[0].getSpeed());
            LoginWindow.WaitFor(() => log.GetEvents().Any(e => e.RenderedMessage.StartsWith("System.Net.WebException")), "the speed log's failure");
        }
    }
}
