namespace QuickDeployment
{
    /// <summary>
    /// DLL更新結果
    /// </summary>
    public enum UpdateDllEnum
    {
        /// <summary>
        /// 入れ替え
        /// </summary>
        Replace,
        /// <summary>
        /// 追加
        /// </summary>
        Add,
        /// <summary>
        /// 失敗
        /// </summary>
        Fail,
        /// <summary>
        /// 復元
        /// </summary>
        Restore
    }
}
