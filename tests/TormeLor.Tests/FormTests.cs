using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using gviewer;
using Xunit;

namespace TormeLor.Tests
{
    public class FormTests
    {
        [Fact]
        public void StartOpensLoginWindowWithSavedLogin()
        {
            string appData = Path.Combine(Path.GetTempPath(), "tormelor-appdata-" + Guid.NewGuid());
            Environment.SetEnvironmentVariable("localappdata", appData);
            Properties.Settings.Default.login = "alice";
            Properties.Settings.Default.password = "secret";
            Properties.Settings.Default.Save();

            Form1 form = null;
            Thread t = new Thread(() => form = new Form1());
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();

            Assert.Equal("TormeLor v" + Program.VERSION, form.Text);
            Assert.Equal("alice", form.Controls.Find("txtId", false)[0].Text);
            Assert.Equal("secret", form.Controls.Find("txtPassword", false)[0].Text);
            Assert.True(Directory.Exists(Path.Combine(appData, "Chromium", "User Data")));
        }
    }
}
