/*
 * Copies replacement files from a Deployment folder beside the executable into a LeySer
 * installation that it finds through the registry. The first displaced copy of each file is kept
 * under a name ending in _old so that it can be put back later. The Location app setting chooses
 * client or server mode, and the mode decides the registry key, the Client or Server subfolder,
 * and how a version mismatch is handled. GetNewDllNameList builds the DllInfo groups, ReplaceDll
 * or RestoreDll consume them, and the result for each file is reported through LogEventHandler. On
 * a server, ServerUpdate runs the replacement and then stops and restarts the Windows service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Configuration;

namespace QuickDeployment
{
    public class QuickDeploymentCore
    {
        /// <summary>
        /// Cached client install path ending in Client. All three client lookups share it, so
        /// whichever lookup runs first fixes the value for every later call.
        /// </summary>
        private string _leyserAppDir = string.Empty;
        /// <summary>
        /// Cached server install path ending in Server, filled by GetLeyserServerDir.
        /// </summary>
        private string _leyserServerDir = string.Empty;
        /// <summary>
        /// Client or server key chosen by the constructor, because a None location throws before
        /// this is set.
        /// </summary>
        private string _RegistryKeyName = string.Empty;
        /// <summary>
        /// Raised once for each processed file by ReplaceDll and RestoreDll. It is null when nobody
        /// subscribes, and it is checked before each raise.
        /// </summary>
        public event Action<LogInfo> LogEventHandler;
        private UpdateLocation _Location;
        private const string DLLDIR = "Deployment";
        private const string _AspClientRegistryKeyName = @"SOFTWARE\GrapeCity\LeySer Services 8.5(ASP)\Client";
        /// <summary>
        /// One MD5 instance reused by every md5_hash call on this object.
        /// </summary>
        private MD5 md5 = MD5.Create();
        public QuickDeploymentCore()
        {
            // Fills _Location from the configuration, and the registry key chosen below depends on
            // it.
            GetLocation();
            if (_Location == UpdateLocation.None)
            {
                throw new Exception("配置ファイルが正しくありません。");
            }

            if (_Location == UpdateLocation.Client)
            {
                _RegistryKeyName = @"SOFTWARE\GrapeCity\LeySer Services 8.5\Client";
            }
            else if (_Location == UpdateLocation.Server)
            {
                _RegistryKeyName = @"SOFTWARE\GrapeCity\LeySer Services 8.5\Server";
            }
        }
        /// <summary>
        /// 実行場所
        /// </summary>
        /// <returns></returns>
        public UpdateLocation GetLocation()
        {
            // Expects the Location key to exist, because a missing key gives null and Equals then
            // throws. Example: "1" gives Client, "2" gives Server, and "3" or "" gives None.
            var location = ConfigurationManager.AppSettings["Location"];
            _Location = location.Equals("1") ? UpdateLocation.Client : (location.Equals("2") ? UpdateLocation.Server : UpdateLocation.None);
            return _Location;
        }
        /// <summary>
        /// レーザーシステムのインストール先ディレクトリを取得
        /// </summary>
        /// <returns></returns>
        public string GetLeyserDir()
        {
            // Client mode returns the install path with Client appended, and server mode the one
            // with Server appended. Both cache the path after the first registry read.
            if (_Location == UpdateLocation.Client)
            {
                return GetLeyserAppDir();
            }
            else if (_Location == UpdateLocation.Server)
            {
                return GetLeyserServerDir();
            }
            return string.Empty;
        }
        /// <summary>
        /// サーバーとクライアント：CS
        /// サーバー：ASP
        /// </summary>
        public string ServiceType { get; set; }

        /// <summary>
        /// CS版クライアント
        /// </summary>
        /// <returns></returns>
        public string GetLeyserAppDir()
        {
            try
            {
                // Only the first call reads the registry. Later calls return the cached path and
                // leave ServiceType as it was set then.
                if (string.IsNullOrEmpty(_leyserAppDir))
                {
                    object key = null;
                    // The ASP key is tried first, so a machine with both ASP and CS clients gets
                    // the ASP path and ServiceType ASP.
                    var regKey = Registry.LocalMachine.OpenSubKey(_AspClientRegistryKeyName);
                    if (regKey != null)
                    {
                        key = regKey.GetValue("Install_Dir");
                        ServiceType = "ASP";
                    }
                    // Falls back to the CS key only when the ASP key or its Install_Dir value is
                    // absent.
                    if (key == null)
                    {
                        regKey = Registry.LocalMachine.OpenSubKey(_RegistryKeyName);
                        if (regKey != null)
                        {
                            key = regKey.GetValue("Install_Dir");
                            ServiceType = "CS";
                        }
                    }
                    if (key == null)
                    {
                        throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
                    }
                    var installDir = Convert.ToString(key);
                    // Example: Install_Dir C:\LeySer gives C:\LeySer\Client.
                    _leyserAppDir = Path.Combine(installDir, "Client");
                }
                return _leyserAppDir;
            }
            catch
            {
                // Any failure, including the RegistryException thrown above or a registry access
                // error, surfaces as the same not-installed RegistryException.
                throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
            }
        }

        public string GetASPLeyserAppDir()
        {
            try
            {
                // Shares the _leyserAppDir cache with the other client lookups. If the cache is
                // already filled, no ASP check happens.
                if (string.IsNullOrEmpty(_leyserAppDir))
                {
                    object key = null;
                    // Reads the ASP key only, with no CS fallback, so a machine with only the CS
                    // client fails here.
                    var regKey = Registry.LocalMachine.OpenSubKey(_AspClientRegistryKeyName);
                    if (regKey != null)
                    {
                        key = regKey.GetValue("Install_Dir");
                        ServiceType = "ASP";
                    }
                    if (key == null)
                    {
                        throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
                    }
                    var installDir = Convert.ToString(key);
                    _leyserAppDir = Path.Combine(installDir, "Client");
                }
                return _leyserAppDir;
            }
            catch
            {
                throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
            }
        }
        public string GetCSLeyserAppDir()
        {
            try
            {
                if (string.IsNullOrEmpty(_leyserAppDir))
                {
                    object key = null;
                    // Reads the CS key only, through _RegistryKeyName, which holds the client key
                    // in client mode.
                    var regKey = Registry.LocalMachine.OpenSubKey(_RegistryKeyName);
                    if (regKey != null)
                    {
                        key = regKey.GetValue("Install_Dir");
                        ServiceType = "CS";
                    }
                    if (key == null)
                    {
                        throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
                    }
                    var installDir = Convert.ToString(key);
                    _leyserAppDir = Path.Combine(installDir, "Client");
                }
                return _leyserAppDir;
            }
            catch
            {
                throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
            }
        }
        /// <summary>
        /// CS版サーバー
        /// </summary>
        /// <returns></returns>
        public string GetLeyserServerDir()
        {
            try
            {
                if (string.IsNullOrEmpty(_leyserServerDir))
                {
                    var regKey = Registry.LocalMachine.OpenSubKey(_RegistryKeyName);
                    if (regKey == null)
                    {
                        throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
                    }
                    // A key that exists but has no Install_Dir value makes ToString throw on null,
                    // and the catch turns that into the not-installed error.
                    var installDir = regKey.GetValue("Install_Dir").ToString();
                    // Example: Install_Dir D:\LeySer gives D:\LeySer\Server.
                    _leyserServerDir = Path.Combine(installDir, "Server");
                }
                return _leyserServerDir;
            }
            catch
            {
                throw new RegistryException("このパソコンにレーザーシステムがインストールされていません。");
            }
        }
        /// <summary>
        /// レーザーシステムのインストールを確認する
        /// </summary>
        /// <returns></returns>
        public bool CheckLeyserInstalled()
        {
            try
            {
                // The result depends only on whether the lookup throws. The lookups also fill the
                // path cache and ServiceType as a side effect.
                if (_Location == UpdateLocation.Client)
                {
                    // A missing ClientMode key throws here and gives false. A value other than 1,
                    // 2 or 3 performs no check and gives true.
                    string clientMode = ConfigurationManager.AppSettings["ClientMode"].ToString();
                    if (clientMode == "1")
                    {
                        GetASPLeyserAppDir();
                    }
                    else if (clientMode == "2")
                    {
                        GetCSLeyserAppDir();
                    }
                    else if (clientMode == "3")
                    {
                        // Mode 3 accepts either install, trying ASP first.
                        GetLeyserAppDir();
                    }
                }
                else if (_Location == UpdateLocation.Server)
                {
                    GetLeyserServerDir();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 更新対象のDLL一覧を取得するファイルのパスを取得
        /// </summary>
        /// <returns></returns>
        public List<DllInfo> GetNewDllNameList()
        {
            // Collects the files in the Deployment folder beside the executable and in its direct
            // subfolders only. Deeper folders are not scanned.
            List<DllInfo> lst = new List<DllInfo>();
            var strAppPath = Application.StartupPath;
            var dir = Path.Combine(strAppPath, DLLDIR);
            // Throws if the Deployment folder itself is missing.
            string[] directories = Directory.GetDirectories(dir);
            GetFiles(dir, lst);
            if (directories != null && directories.Length > 0)
            {
                foreach (var directory in directories)
                {
                    GetFiles(directory, lst);
                }
            }
            return lst;
        }

        private void GetFiles(string directory, List<DllInfo> lst)
        {
            // A folder with no files adds no entry, so empty product folders are skipped.
            string[] files = Directory.GetFiles(directory);
            if (files != null && files.Length > 0)
            {
                var dl = new DllInfo() { DllList = new List<DllEx>() };
                // Files directly in Deployment, or in a folder equal to the install path, target
                // the install root. Any other folder name becomes the product subfolder. Example:
                // Deployment\Report\a.dll gives ProductDirectory Report and is later copied to the
                // install path plus Report.
                if (GetLeyserDir().Equals(directory))
                {
                    dl.ProductDirectory = string.Empty;
                }
                else
                {
                    dl.ProductDirectory = Path.GetFileName(directory);
                    if (dl.ProductDirectory == DLLDIR)
                    {
                        dl.ProductDirectory = string.Empty;
                    }
                }
                foreach (var file in files)
                {
                    // Location is the source folder, and ReplaceDll copies from there.
                    var dll = new DllEx() { FileName = Path.GetFileName(file), Location = directory };
                    dl.DllList.Add(dll);
                }
                lst.Add(dl);
            }
        }

        /// <summary>
        /// サーバー更新方法
        /// </summary>
        /// <returns></returns>
        public bool ServerUpdate()
        {
            var success = true;
            // Works on a fresh instance that rereads the configuration, not on this one.
            var core = new QuickDeploymentCore();
            if (core.GetLocation() == UpdateLocation.Server)
            {
                try
                {
                    // Files are swapped first, then the service is stopped and restarted, with a
                    // one-second pause after each service step. A failure in any step skips the
                    // rest.
                    core.ReplaceDll(core.GetNewDllNameList());
                    core.StopLeyserService();
                    System.Threading.Thread.Sleep(1000);
                    core.StartLeyserService();
                    System.Threading.Thread.Sleep(1000);
                    MessageBox.Show("更新に成功しました。ご協力ありがとうございました。", "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (RegistryException ex)
                {
                    success = false;
                    MessageBox.Show(ex.Message, "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (ApplicationException ex)
                {
                    success = false;
                    MessageBox.Show(ex.Message, "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception)
                {
                    success = false;
                    MessageBox.Show("更新が失敗しました。権限があるかレーザーシステムが実行中かを確認してください。", "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                finally
                {
                    // Exit runs whether or not the update succeeded.
                    Application.Exit();
                }
            }
            // Outside server mode nothing is done and true is returned.
            return success;
        }

        /// <summary>
        /// クライアント更新方法
        /// </summary>
        /// <param name="dllList">更新対象のdllファイルリスト</param>
        /// <returns></returns>
        public bool ReplaceDll(List<DllInfo> dllList)
        {
            // Always returns true, and failures surface as exceptions from the overload that
            // handles one folder.
            var dir = GetLeyserDir();
            foreach (var dll in dllList)
            {
                // An empty ProductDirectory means the install root itself.
                var productPath = string.IsNullOrEmpty(dll.ProductDirectory) ? dir : Path.Combine(dir, dll.ProductDirectory);
                ReplaceDll(productPath, dll.DllList);
            }
            return true;
        }

        /// <summary>
        /// クライアント更新方法
        /// </summary>
        /// <param name="productPath">製品インストール先のディレクトリ</param>
        /// <param name="list">更新対象のdll一覧</param>
        /// <returns></returns>
        private void ReplaceDll(string productPath, List<DllEx> list)
        {
            // A missing target folder aborts the whole run, including groups that have not yet
            // been processed.
            if (!Directory.Exists(productPath))
            {
                throw new ApplicationException("インストール先のフォルダが存在しません。");
            }
            foreach (var item in list)
            {
                // FileVersion here reads the version of the new file in the deployment folder.
                var logInfo = new LogInfo { DllName = item.FileName, FileVersion = item.FileVersion, };
                var oldDll = Path.Combine(productPath, item.FileName);
                var newDll = Path.Combine(item.Location, item.FileName);
                // Describes the installed copy so that CheckFile can read its version.
                var productDll = new DllEx() { FileName = item.FileName, Location = productPath };
                if (File.Exists(oldDll))
                {
                    logInfo.UpdateResult = UpdateDllEnum.Replace;
                    // Replacement proceeds only when the installed file and the new file report
                    // the same file version. Client mode logs Fail and skips the file, and server
                    // mode throws and stops the run.
                    if (!CheckFile(productDll, item))
                    {
                        if (_Location == UpdateLocation.Client)
                        {
                            logInfo.UpdateResult = UpdateDllEnum.Fail;
                            logInfo.Message = "更新対象DLLのバージョンが異なっているため、入れ替えることができません。";
                            if (LogEventHandler != null)
                            {
                                LogEventHandler(logInfo);
                            }
                            continue;
                        }
                        else if (_Location == UpdateLocation.Server)
                        {
                            throw new Exception("更新対象DLLのバージョンが異なっているため、入れ替えることができません。");
                        }
                    }
                    // Only the first displaced copy is kept as _old. On later runs the current
                    // file is deleted instead, so RestoreDll returns to the state before the first
                    // update.
                    if (File.Exists(oldDll + "_old"))
                    {
                        File.Delete(oldDll);
                    }
                    else
                    {
                        File.Move(oldDll, oldDll + "_old");
                    }
                }
                else
                {
                    logInfo.UpdateResult = UpdateDllEnum.Add;
                }
                // Copy does not overwrite, and the target name is free here because the file was
                // moved, deleted or never existed.
                File.Copy(newDll, oldDll);
                if (LogEventHandler != null)
                {
                    LogEventHandler(logInfo);
                }
            }

        }

        /// <summary>
        /// Compares the file version strings. Both branches perform the same check, and None
        /// returns false.
        /// </summary>
        private bool CheckFile(DllEx d1, DllEx d2)
        {
            if (_Location == UpdateLocation.Client)
            {
                return d1.FileVersion.Equals(d2.FileVersion);
            }
            else if (_Location == UpdateLocation.Server)
            {
                return d1.FileVersion.Equals(d2.FileVersion);
            }
            return false;
        }

        /// <summary>
        /// DLL復元
        /// </summary>
        /// <param name="dllList">復元対象のdllファイルリスト</param>
        /// <returns></returns>
        public bool RestoreDll(List<DllInfo> dllList)
        {
            var dir = GetLeyserDir();
            foreach (var dll in dllList)
            {
                var productPath = string.IsNullOrEmpty(dll.ProductDirectory) ? dir : Path.Combine(dir, dll.ProductDirectory);
                RestoreDll(productPath, dll.DllList);
            }
            return true;
        }

        /// <summary>
        /// DLL復元
        /// </summary>
        /// <param name="productPath">製品インストール先のディレクトリ</param>
        /// <param name="list">復元対象のdll一覧</param>
        /// <returns></returns>
        private void RestoreDll(string productPath, List<DllEx> list)
        {
            if (!Directory.Exists(productPath))
            {
                throw new ApplicationException("インストール先のフォルダが存在しません。");
            }
            foreach (var item in list)
            {
                var logInfo = new LogInfo { DllName = item.FileName, FileVersion = item.FileVersion, };
                var oldDll = Path.Combine(productPath, item.FileName);

                // Without an _old backup nothing changes, and a Fail entry with a message is
                // logged.
                if (File.Exists(oldDll + "_old"))
                {
                    // The current file is deleted before the rename because Move fails if the
                    // destination exists.
                    File.Delete(oldDll);
                    File.Move(oldDll + "_old", oldDll);
                    logInfo.UpdateResult = UpdateDllEnum.Restore;
                }
                else
                {
                    logInfo.UpdateResult = UpdateDllEnum.Fail;
                    logInfo.Message = "元のファイルが存在しないため、復元が失敗しました。";
                }
                if (LogEventHandler != null)
                {
                    LogEventHandler(logInfo);
                }
            }
        }
        /// <summary>
        /// サービスを停止（サーバー）
        /// </summary>
        /// <returns></returns>
        public bool StopLeyserService()
        {
            try
            {
                // Stop only requests the stop and does not wait. StartLeyserService waits for the
                // stop to finish.
                using (var sc = new ServiceController("LeyserCSWinService"))
                {
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// サービスを起動（サーバー）
        /// </summary>
        /// <returns></returns>
        public bool StartLeyserService()
        {
            try
            {
                using (var sc = new ServiceController("LeyserCSWinService"))
                {
                    // Waits without a timeout until the stop completes. Refresh makes the next
                    // Status read current, because ServiceController caches the status.
                    if (sc.Status == ServiceControllerStatus.StopPending)
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Stopped);
                        sc.Refresh();
                    }
                    // Start is requested only if the service is not already running.
                    if (sc.Status != ServiceControllerStatus.Running)
                    {
                        sc.Start();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the MD5 of the file's contents as uppercase hex with no separators. Example:
        /// bytes 0A FF become "0A-FF" and then "0AFF".
        /// </summary>
        public string md5_hash(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", String.Empty);
            }
        }
    }

    public class DllInfo
    {
        /// <summary>
        /// 製品フォルダ
        /// </summary>
        public string ProductDirectory { get; set; }
        /// <summary>
        /// Files from one source folder, all installed into the same product folder.
        /// </summary>
        public List<DllEx> DllList { get; set; }
    }
    public class DllEx
    {
        public string FileName { get; set; }
        public string Location { get; set; }
        private string _FileVersion = string.Empty;
        /// <summary>
        /// Read lazily from the file at Location plus FileName and cached. A null or empty version
        /// is read again on every access.
        /// </summary>
        public string FileVersion
        {
            get
            {
                if (string.IsNullOrEmpty(_FileVersion))
                {
                    _FileVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Location, FileName)).FileVersion;
                }
                return _FileVersion;
            }
        }
    }
}
