/*
 * Windows form for applying or rolling back DLL updates. Each button passes the core's deployment
 * list to ReplaceDll or RestoreDll. Each LogInfo the core raises through LogEventHandler becomes a
 * row in the grid. The install check runs on Load and closes the form when it fails.
 */
using System;
using System.Windows.Forms;

namespace QuickDeployment
{
    /// <summary>
    /// クライアント更新画面
    /// </summary>
    public partial class frmDeployment : Form
    {
        private QuickDeploymentCore _core;

        public frmDeployment()
        {
            InitializeComponent();
            // As CoreTests shows, the core constructor throws when the configured Location is
            // neither client nor server, so the form then fails to construct.
            _core = new QuickDeploymentCore();
            // Subscribed before any button can be clicked, so every entry logged during an update
            // or restore reaches the grid.
            _core.LogEventHandler += AddLog;
        }

        /// <summary>
        /// レーザーシステムのインストールを確認する
        /// </summary>
        private void frmDeployment_Load(object sender, EventArgs e)
        {
            if (!_core.CheckLeyserInstalled())
            {
                MessageBox.Show("このパソコンにレーザーシステムがインストールされていません。", "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // The list is built inside the lambda, so an error from GetNewDllNameList or from
            // ReplaceDll reaches Execute's handlers.
            Execute(() => _core.ReplaceDll(_core.GetNewDllNameList()));
        }

        /// <summary>
        /// 復元
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            Execute(() => _core.RestoreDll(_core.GetNewDllNameList()));
        }

        /// <summary>
        /// 処理を実行し、例外をメッセージで表示する
        /// </summary>
        /// <param name="action">更新または復元</param>
        private void Execute(Func<bool> action)
        {
            try
            {
                // The bool result is not used. The outcome for each file shows up only in the log
                // rows.
                action();
            }
            catch (ApplicationException ex)
            {
                // ApplicationException carries text meant for the user, such as a missing install
                // folder, and it is shown as it is.
                MessageBox.Show(ex.Message, "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
                // Any other exception gets a fixed hint about access rights or the system still
                // running.
                MessageBox.Show("更新が失敗しました。権限があるかレーザーシステムが実行中かを確認してください。", "更新プログラム", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// ログを一覧に追加する
        /// </summary>
        /// <param name="logInfo">ログ</param>
        private void AddLog(LogInfo logInfo)
        {
            dgvLog.Rows.Add(logInfo.DllName, logInfo.FileVersion, logInfo.UpdateResult, logInfo.Message);
        }
    }
}
