// Stands in for HandyControl's Growl: a success notice at the top right of the main window that
// closes itself after GrowlInfo.WaitTime seconds, or when clicked.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public static class Growl
    {
        /// <summary>
        /// This stub reads only Message and WaitTime from info and always closes on a timer;
        /// HandyControl's Growl also honours other GrowlInfo settings, such as StaysOpen, which
        /// keeps the notice open.
        /// </summary>
        public static void Success(GrowlInfo info)
        {
            var owner = Application.Current?.MainWindow;
            var notice = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Owner = owner != null && owner.IsVisible ? owner : null,
                Content = new Border
                {
                    Background = Brushes.SeaGreen,
                    Padding = new Thickness(16, 10, 16, 10),
                    Child = new TextBlock { Text = info.Message, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, MaxWidth = 320 }
                }
            };
            notice.Loaded += (s, e) =>
            {
                Rect area = notice.Owner != null
                    ? new Rect(notice.Owner.Left, notice.Owner.Top, notice.Owner.ActualWidth, notice.Owner.ActualHeight)
                    : SystemParameters.WorkArea;
                notice.Left = area.Right - notice.ActualWidth - 20;
                notice.Top = area.Top + 40;
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(1, info.WaitTime)) };
            timer.Tick += (s, e) => notice.Close();
            notice.Closed += (s, e) => timer.Stop();
            notice.MouseLeftButtonDown += (s, e) => notice.Close();
            notice.Show();
            timer.Start();
        }
    }
}
