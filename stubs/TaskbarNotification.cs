// Stand-in for the balloon-tip part of Hardcodet.NotifyIcon.Wpf, which is not served here:
// H.NotifyIcon.Wpf's TaskbarIcon (the same XAML namespace) shows the notification.
using H.NotifyIcon;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// Hardcodet also has Info, Warning and Error.
    /// </summary>
    public enum BalloonIcon
    {
        None = NotificationIcon.None
    }

    public static class TaskbarIconExtensions
    {
        public static void ShowBalloonTip(this TaskbarIcon icon, string title, string message, BalloonIcon symbol)
        {
            icon.ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
