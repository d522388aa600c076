using gviewer;
using Xunit;

namespace TormeLor.Tests
{
    public class ServerChooserTests
    {
        class Listener : IConnectionListener
        {
            public void updateCounter(int count) { }
        }

        [Theory]
        [InlineData("Access denied")]
        [InlineData("scp: speedtest.dat: no such file or directory")]
        public void FailedDownloadGivesTheFirstServer(string message)
        {
            LoginWindow.Gscp("2301", "sleep 3");
            LoginWindow.Gscp("2302", "echo '" + message + "'");
            SshServer[] servers = { new SshServer("localhost", "2301"), new SshServer("localhost", "2302") };
            ServerChooser chooser = new ServerChooser(servers, "speedtest.dat", 1024);
            chooser.addConnectionListener(new Listener());

            Assert.Same(servers[0], chooser.choose("bob", "secret"));
        }
    }
}
