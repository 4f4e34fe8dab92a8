/*
 * Entry point for the updater. In server mode it asks for confirmation and then runs the update
 * with a service restart. Otherwise it opens the deployment window.
 */
using System;
using System.Windows.Forms;

namespace QuickDeployment
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The constructor throws when the Location setting is neither 1 nor 2. That happens
            // before any window or dialog is shown.
            QuickDeploymentCore core = new QuickDeploymentCore();
            if (core.GetLocation() == UpdateLocation.Server)
            {
                DialogResult ret = MessageBox.Show("サービスを再起動します。他のクライアントがログインしていないことを確かめて「OK」ボタンをクリックしてください。", "レーザーシステム更新", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                if (ret == DialogResult.OK)
                {
                    core.ServerUpdate();
                }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new frmDeployment());
            }
        }
    }
}
