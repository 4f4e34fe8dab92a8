namespace QuickDeployment
{
    /// <summary>
    /// 実行場所
    /// </summary>
    public enum UpdateLocation
    {
        /// <summary>
        /// 不明（配置ファイルが正しくない）
        /// </summary>
        None,
        /// <summary>
        /// クライアント
        /// </summary>
        Client,
        /// <summary>
        /// サーバー
        /// </summary>
        Server
    }
}
