// Windows サービス コントロール マネージャーの代替（スタブ）です。
// Mono の ServiceController は Windows 以外では実装されていないため、Windows 以外ではこのファイルが
// System.ServiceProcess の代わりに QuickDeployment.exe へ組み込まれます。
// サービスの状態はプロセス内のメモリに保持し（最初は Running）、状態が変わるたびに標準出力へ書き出します。
using System.Collections.Generic;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// サービスの状態
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped,
        StopPending,
        Running
    }

    /// <summary>
    /// サービスの停止・起動（代替）
    /// </summary>
    public class ServiceController : IDisposable
    {
        private static readonly Dictionary<string, ServiceControllerStatus> _Statuses = new Dictionary<string, ServiceControllerStatus>();
        private readonly string _ServiceName;

        /// <summary>
        /// Any name is accepted here. In .NET, reading Status for a service that does not exist
        /// throws InvalidOperationException.
        /// </summary>
        public ServiceController(string name)
        {
            _ServiceName = name;
            lock (_Statuses)
            {
                if (!_Statuses.ContainsKey(name))
                {
                    _Statuses[name] = ServiceControllerStatus.Running;
                }
            }
        }

        /// <summary>
        /// 現在の状態
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                lock (_Statuses)
                {
                    return _Statuses[_ServiceName];
                }
            }
        }

        /// <summary>
        /// サービスを停止する
        /// </summary>
        public void Stop()
        {
            // Stopped is set at once, with no StopPending. In .NET, Stop only sends a request and
            // the service stops later.
            SetStatus(ServiceControllerStatus.Stopped);
        }

        /// <summary>
        /// サービスを起動する
        /// </summary>
        public void Start()
        {
            SetStatus(ServiceControllerStatus.Running);
        }

        /// <summary>
        /// 指定の状態になるまで待つ
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// 状態はメモリから毎回読むため、読み直すものはない
        /// </summary>
        public void Refresh()
        {
        }

        public void Dispose()
        {
        }

        private void SetStatus(ServiceControllerStatus status)
        {
            lock (_Statuses)
            {
                _Statuses[_ServiceName] = status;
            }
            Console.WriteLine(_ServiceName + ": " + status);
        }
    }
}
