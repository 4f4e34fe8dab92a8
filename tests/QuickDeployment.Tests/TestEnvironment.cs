/*
 * Test fixture that writes the Location and ClientMode app settings, registers Install_Dir under
 * HKEY_LOCAL_MACHINE, and creates folders for the tests. It uses a random install folder under the
 * temp directory and a Deployment folder beside the running program. Parallel runs are disabled
 * because every test shares the config file, the registry keys and the Deployment folder. Dispose
 * removes both registry trees and both folders.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuickDeployment.Tests
{
    /// <summary>
    /// テストごとに配置ファイルの設定、レジストリ、インストール先とDeploymentフォルダを用意し、終わったら片付ける
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        /// <summary>
        /// Install writes under these keys. CleanUp deletes both of their parent trees.
        /// </summary>
        public const string ClientKey = @"SOFTWARE\GrapeCity\LeySer Services 8.5\Client";
        public const string ServerKey = @"SOFTWARE\GrapeCity\LeySer Services 8.5\Server";
        public const string AspClientKey = @"SOFTWARE\GrapeCity\LeySer Services 8.5(ASP)\Client";
        /// <summary>
        /// バージョン 1.0.0.0 の DLL が二つと、別のバージョンの DLL
        /// </summary>
        public static readonly string ExeDll = typeof(QuickDeploymentCore).Assembly.Location;
        public static readonly string TestDll = typeof(TestEnvironment).Assembly.Location;
        public static readonly string OtherVersionDll = typeof(Assert).Assembly.Location;

        /// <summary>
        /// Each instance gets a new random folder name, so install folders never collide across
        /// instances.
        /// </summary>
        public readonly string InstallDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// This is a fixed path shared by every test. The constructor wipes it and then recreates
        /// it empty.
        /// </summary>
        public readonly string DeploymentDir = Path.Combine(Application.StartupPath, "Deployment");

        public TestEnvironment(string location, string clientMode = "3")
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Both settings must already exist in the config file. Indexing a missing key gives
            // null, and setting Value on it throws.
            config.AppSettings.Settings["Location"].Value = location;
            config.AppSettings.Settings["ClientMode"].Value = clientMode;
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            // Mono の RefreshSection は読み直さないため、読み込み済みの設定を捨てる
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            // The null-conditional calls make this step do nothing where those private fields do
            // not exist.
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
            // CleanUp runs first, so keys and folders left by an earlier run are removed before
            // this test starts.
            CleanUp();
            Directory.CreateDirectory(DeploymentDir);
        }

        /// <summary>
        /// インストールの代わりに Install_Dir を登録し、インストール先のフォルダを作る
        /// </summary>
        public string Install(string keyName, string folder)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                // Client and server keys both point at the same InstallDir. The returned path is
                // the subfolder created under it.
                key.SetValue("Install_Dir", InstallDir);
            }
            return Directory.CreateDirectory(Path.Combine(InstallDir, folder)).FullName;
        }

        /// <summary>
        /// 更新対象のDLLをDeploymentフォルダ（product が空でなければその製品フォルダ）に置く
        /// </summary>
        public void Deploy(string product, string fileName, string source)
        {
            var dir = Directory.CreateDirectory(Path.Combine(DeploymentDir, product)).FullName;
            // File.Copy without overwrite throws if that file name was already deployed to the
            // folder.
            File.Copy(source, Path.Combine(dir, fileName));
        }

        public void Dispose()
        {
            CleanUp();
        }

        private void CleanUp()
        {
            // Passing false means a tree that does not exist is not an error.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GrapeCity\LeySer Services 8.5", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\GrapeCity\LeySer Services 8.5(ASP)", false);
            foreach (var dir in new[] { DeploymentDir, InstallDir })
            {
                if (Directory.Exists(dir))
                {
                    // The delete is recursive, so the contents of each folder go as well.
                    Directory.Delete(dir, true);
                }
            }
        }
    }
}
