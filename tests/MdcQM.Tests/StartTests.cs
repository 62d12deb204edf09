using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MdcQM;
using Xunit;

namespace MdcQM.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWindowStartsEveryPluginAndSavesTheProfileOnClose()
        {
            string profile;
            IProxy[] plugins;
            using (var app = new AppHost())
            {
                profile = app.ProfilePath;
                plugins = app.Ui(() => app.Main.Plugins);
                Assert.Equal(new[] { "MDC", "IB", "DDE" }, plugins.Select(p => p.UKey));
                Assert.Equal(new object[] { plugins[0] }, app.Ui(() => app.Main.Remotes));
                Assert.Equal(new object[] { plugins[1], plugins[2] }, app.Ui(() => app.Main.Locals));
                AppHost.WaitUntil(() => plugins.All(p => p.ProxyState == ProxyState.Started), "every plugin started");
            }
            // Closing the window stops each plugin; MDC reaches Stoped once its Stop has finished.
            AppHost.WaitUntil(() => plugins.All(p => p.ProxyState == ProxyState.Stoped), "every plugin stopped");

            var saved = new ProfileCenter(profile).Main.Plugins.Values;
            Assert.Equal(new[] { "MDC", "IB", "DDE" }, saved.Select(p => p.Key));
            Assert.All(saved, p => Assert.True(p.AutoRun));

            // The password is saved under the user's DPAPI key, not under the DES key built into the
            // program, and one saved in the DES form still reads.
            Assert.Equal("demo123", ((ProfileCenter.MDCProfile)saved.First()).Password);
            string stored = Regex.Match(File.ReadAllText(profile), "<Password>(.+)</Password>").Groups[1].Value, des;
            try { des = ProfileCenter.DESDecrypt(Convert.FromBase64String(stored)); } catch (CryptographicException) { des = ""; }
            Assert.DoesNotContain("demo123", des);
            string legacy = Convert.ToBase64String(ProfileCenter.DESEncrypt("0A\tdemo123\t" + Environment.MachineName + "\t1B"));
            Assert.Equal("demo123", ProfileCenter.MachineDecrypt(legacy, false));
        }
    }
}
