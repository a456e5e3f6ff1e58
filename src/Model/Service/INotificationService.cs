using System.Drawing;

namespace Velretra.MireZo.Model.Service
{
    /// <summary>
    /// システムトレイ通知サービス提供
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// システムトレイ通知
        /// </summary>
        /// <param name="title">タイトル</param>
        /// <param name="content">内容</param>
        /// <param name="icon">アイコン</param>
        void Notify(string title, string content, Icon icon);
    }
}
