namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// Windows スタートアップ設定サービス
    /// </summary>
    public interface IStartupService
    {
        /// <summary>
        /// スタートアップに登録
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="exePath"></param>
        void RegisterApp( string appName, string exePath );

        /// <summary>
        /// スタートアップから削除
        /// </summary>
        /// <param name="appName"></param>
        void UnregisterApp( string appName );

        /// <summary>
        /// スタートアップ登録済みか
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="exePath"></param>
        /// <returns></returns>
        bool IsAppRegistered( string appName, string exePath );
    }
}
