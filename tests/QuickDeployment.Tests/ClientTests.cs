/*
 * xUnit tests that drive QuickDeploymentCore in client mode the way the form does, collecting each
 * LogInfo raised through LogEventHandler. Each test compares those entries as sorted text rows.
 * The tests cover replacing a DLL of the same version and adding a new one, refusing a DLL whose
 * installed version differs, restoring from the _old backup, and how ClientMode decides which
 * registry key counts as an install. Each test builds and disposes its own TestEnvironment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace QuickDeployment.Tests
{
    /// <summary>
    /// frmDeployment と同じようにコアを通す（LogEventHandler で一覧の行を集める）
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so this list starts empty in every
        /// test.
        /// </summary>
        private readonly List<LogInfo> _logs = new List<LogInfo>();

        /// <summary>
        /// 画面と同じように LogEventHandler で一覧の行を集めるコア
        /// </summary>
        private QuickDeploymentCore NewCore()
        {
            var core = new QuickDeploymentCore();
            core.LogEventHandler += _logs.Add;
            return core;
        }

        private List<string> Rows()
        {
            // Rows are sorted, so the order in which the core raises entries does not matter. A
            // row with no message ends in a space, for example "A.dll Replace ".
            return _logs.Select(l => l.DllName + " " + l.UpdateResult + " " + l.Message).OrderBy(r => r).ToList();
        }

        [Fact]
        public void UpdateReplacesSameVersionAndAddsNew()
        {
            using (var env = new TestEnvironment("1"))
            {
                var client = env.Install(TestEnvironment.ClientKey, "Client");
                var installed = Path.Combine(client, "A.dll");
                File.Copy(TestEnvironment.ExeDll, installed);
                env.Deploy("", "A.dll", TestEnvironment.TestDll);
                env.Deploy("", "B.dll", TestEnvironment.TestDll);
                var core = NewCore();

                core.ReplaceDll(core.GetNewDllNameList());

                // A.dll existed, so it is replaced and its previous bytes are kept as A.dll_old.
                // B.dll did not exist, so it is added.
                Assert.Equal(new[] { "A.dll Replace ", "B.dll Add " }, Rows());
                Assert.Equal(File.ReadAllBytes(TestEnvironment.TestDll), File.ReadAllBytes(installed));
                Assert.Equal(File.ReadAllBytes(TestEnvironment.ExeDll), File.ReadAllBytes(installed + "_old"));
                Assert.True(File.Exists(Path.Combine(client, "B.dll")));

                // 次の更新：新しいDLLが入り、最初の _old は残る
                File.Copy(TestEnvironment.ExeDll, Path.Combine(env.DeploymentDir, "A.dll"), true);
                core.ReplaceDll(core.GetNewDllNameList());

                Assert.Equal(File.ReadAllBytes(TestEnvironment.ExeDll), File.ReadAllBytes(installed));
                Assert.Equal(File.ReadAllBytes(TestEnvironment.ExeDll), File.ReadAllBytes(installed + "_old"));
            }
        }

        [Fact]
        public void UpdateRefusesAnotherVersion()
        {
            using (var env = new TestEnvironment("1"))
            {
                var installed = Path.Combine(env.Install(TestEnvironment.ClientKey, "Client"), "A.dll");
                // OtherVersionDll has a different version from the deployed TestDll.
                File.Copy(TestEnvironment.OtherVersionDll, installed);
                env.Deploy("", "A.dll", TestEnvironment.TestDll);
                var core = NewCore();

                core.ReplaceDll(core.GetNewDllNameList());

                // Client mode reports the refusal as a Fail row instead of throwing. The server
                // test below expects an exception for the same case.
                Assert.Equal(new[] { "A.dll Fail 更新対象DLLのバージョンが異なっているため、入れ替えることができません。" }, Rows());
                Assert.Equal(File.ReadAllBytes(TestEnvironment.OtherVersionDll), File.ReadAllBytes(installed));
                // A refused file is left untouched and no backup is made.
                Assert.False(File.Exists(installed + "_old"));
            }
        }

        [Fact]
        public void RestoreMovesOldBackOrFails()
        {
            using (var env = new TestEnvironment("1"))
            {
                var client = env.Install(TestEnvironment.ClientKey, "Client");
                var installed = Path.Combine(client, "A.dll");
                File.Copy(TestEnvironment.TestDll, installed);
                // A.dll has a backup and B.dll has none.
                File.Copy(TestEnvironment.ExeDll, installed + "_old");
                env.Deploy("", "A.dll", TestEnvironment.TestDll);
                env.Deploy("", "B.dll", TestEnvironment.TestDll);
                var core = NewCore();

                core.RestoreDll(core.GetNewDllNameList());

                // A.dll_old is moved back over A.dll, which uses up the backup. B.dll has nothing
                // to restore, so it gets a Fail row instead of an exception.
                Assert.Equal(new[] { "A.dll Restore ", "B.dll Fail 元のファイルが存在しないため、復元が失敗しました。" }, Rows());
                Assert.Equal(File.ReadAllBytes(TestEnvironment.ExeDll), File.ReadAllBytes(installed));
                Assert.False(File.Exists(installed + "_old"));
            }
        }

        [Fact]
        public void InstallCheckFollowsClientMode()
        {
            // With nothing registered, even mode "3" finds no install.
            Assert.False(IsInstalled("3", null));
            // Mode "1" accepts only the (ASP) client key, mode "2" accepts only the plain client
            // key, and mode "3" accepts either.
            Assert.True(IsInstalled("1", TestEnvironment.AspClientKey));
            Assert.False(IsInstalled("1", TestEnvironment.ClientKey));
            Assert.True(IsInstalled("2", TestEnvironment.ClientKey));
            Assert.False(IsInstalled("2", TestEnvironment.AspClientKey));
            Assert.True(IsInstalled("3", TestEnvironment.AspClientKey));
            Assert.True(IsInstalled("3", TestEnvironment.ClientKey));
        }

        /// <summary>
        /// Location is always "1" here. A null keyName registers no key.
        /// </summary>
        private static bool IsInstalled(string clientMode, string keyName)
        {
            using (var env = new TestEnvironment("1", clientMode))
            {
                if (keyName != null)
                {
                    env.Install(keyName, "Client");
                }
                return new QuickDeploymentCore().CheckLeyserInstalled();
            }
        }
    }
}
