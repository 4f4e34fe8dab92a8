namespace QuickDeployment
{
    public class LogInfo
    {
        /// <summary>
        /// ファイル名
        /// </summary>
        public string DllName { get; set; }
        /// <summary>
        /// バージョン
        /// </summary>
        public string FileVersion { get; set; }
        /// <summary>
        /// Set to Replace, Add, Restore or Fail; Message is set only on Fail.
        /// </summary>
        public UpdateDllEnum UpdateResult { get; set; }
        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string Message { get; set; }
    }
}
