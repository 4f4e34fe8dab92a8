/*
 * Tests the server path by calling the core in the order ReplaceDll, StopLeyserService,
 * StartLeyserService, with console output captured to check the service changes. A version
 * mismatch, which client mode logs as a Fail row, is thrown here. A product folder missing from
 * the install throws an ApplicationException.
 */
using System;
using System.IO;
using Xunit;

namespace QuickDeployment.Tests
{
    /// <summary>
    /// ServerUpdate と同じ順序でコアを通す（ServerUpdate はメッセージボックスを出すため）
    /// </summary>
    public class ServerUpdateTests
    {
        [Fact]
        public void ServerUpdateReplacesAddsAndRestartsTheService()
        {
            using (var env = new TestEnvironment("2"))
            {
                var server = env.Install(TestEnvironment.ServerKey, "Server");
                // Product1 must exist under the install folder for B.dll to be placed, in contrast
                // to ProductFolderMissingFromTheInstallThrows.
                var product = Directory.CreateDirectory(Path.Combine(server, "Product1")).FullName;
                File.Copy(TestEnvironment.ExeDll, Path.Combine(server, "A.dll"));
                env.Deploy("", "A.dll", TestEnvironment.TestDll);
                env.Deploy("Product1", "B.dll", TestEnvironment.TestDll);
                var output = new StringWriter();
                var console = Console.Out;
                // The stub ServiceController writes each status change to standard output. The
                // finally block restores the console even if a call throws.
                Console.SetOut(output);
                try
                {
                    var core = new QuickDeploymentCore();
                    core.ReplaceDll(core.GetNewDllNameList());
                    core.StopLeyserService();
                    core.StartLeyserService();
                }
                finally
                {
                    Console.SetOut(console);
                }

                Assert.Equal(File.ReadAllBytes(TestEnvironment.ExeDll), File.ReadAllBytes(Path.Combine(server, "A.dll_old")));
                Assert.Equal(File.ReadAllBytes(TestEnvironment.TestDll), File.ReadAllBytes(Path.Combine(server, "A.dll")));
                Assert.Equal(File.ReadAllBytes(TestEnvironment.TestDll), File.ReadAllBytes(Path.Combine(product, "B.dll")));
                // Expects exactly one stop and then one start of LeyserCSWinService, each written
                // as "name: status".
                Assert.Equal("LeyserCSWinService: Stopped" + Environment.NewLine + "LeyserCSWinService: Running" + Environment.NewLine, output.ToString());
            }
        }

        [Fact]
        public void ServerRefusesAnotherVersion()
        {
            using (var env = new TestEnvironment("2"))
            {
                var installed = Path.Combine(env.Install(TestEnvironment.ServerKey, "Server"), "A.dll");
                File.Copy(TestEnvironment.OtherVersionDll, installed);
                env.Deploy("", "A.dll", TestEnvironment.TestDll);
                var core = new QuickDeploymentCore();

                // This is the same mismatch as in the client test, but in server mode ReplaceDll
                // throws a plain Exception carrying that message.
                var ex = Assert.Throws<Exception>(() => core.ReplaceDll(core.GetNewDllNameList()));

                Assert.Equal("更新対象DLLのバージョンが異なっているため、入れ替えることができません。", ex.Message);
                Assert.Equal(File.ReadAllBytes(TestEnvironment.OtherVersionDll), File.ReadAllBytes(installed));
                // The installed file stays unchanged and no backup is left.
                Assert.False(File.Exists(installed + "_old"));
            }
        }

        [Fact]
        public void ProductFolderMissingFromTheInstallThrows()
        {
            using (var env = new TestEnvironment("2"))
            {
                env.Install(TestEnvironment.ServerKey, "Server");
                // Product1 is deployed but is never created under the install folder.
                env.Deploy("Product1", "B.dll", TestEnvironment.TestDll);
                var core = new QuickDeploymentCore();

                // ApplicationException is the type the form shows with its own message.
                var ex = Assert.Throws<ApplicationException>(() => core.ReplaceDll(core.GetNewDllNameList()));

                Assert.Equal("インストール先のフォルダが存在しません。", ex.Message);
            }
        }
    }
}
