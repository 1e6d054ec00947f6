// Stands in for HandyControl's Pagination: previous and next buttons, "page / pages", and a page
// number to jump to; a page the user picks raises PageUpdated with that 1-based page.
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;

namespace HandyControl.Controls
{
    public class Pagination : UserControl
    {
        public static readonly DependencyProperty MaxPageCountProperty = DependencyProperty.Register(
            nameof(MaxPageCount), typeof(int), typeof(Pagination), new PropertyMetadata(1, (d, e) => ((Pagination)d).Refresh()));

        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(
            nameof(PageIndex), typeof(int), typeof(Pagination), new PropertyMetadata(1, (d, e) => ((Pagination)d).Refresh()));

        public static readonly DependencyProperty IsJumpEnabledProperty = DependencyProperty.Register(
            nameof(IsJumpEnabled), typeof(bool), typeof(Pagination), new PropertyMetadata(false, (d, e) => ((Pagination)d).Refresh()));

        private readonly Button previous = new Button { Content = "<", Width = 28 };
        private readonly Button next = new Button { Content = ">", Width = 28 };
        private readonly TextBlock pages = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly System.Windows.Controls.TextBox jump = new System.Windows.Controls.TextBox { Width = 40, Margin = new Thickness(8, 0, 4, 0) };
        private readonly Button go = new Button { Content = "Go", Padding = new Thickness(6, 0, 6, 0) };

        public Pagination()
        {
            Content = new StackPanel { Orientation = Orientation.Horizontal, Children = { previous, pages, next, jump, go } };
            previous.Click += (s, e) => MoveTo(PageIndex - 1);
            next.Click += (s, e) => MoveTo(PageIndex + 1);
            go.Click += (s, e) => { if (int.TryParse(jump.Text, out int page)) MoveTo(page); };
            Refresh();
        }

        /// <summary>
        /// In this stub PageUpdated is a plain CLR event, so it does not bubble to parent elements.
        /// In HandyControl it is a routed event.
        /// </summary>
        public event EventHandler<FunctionEventArgs<int>> PageUpdated;

        public int MaxPageCount
        {
            get => (int)GetValue(MaxPageCountProperty);
            set => SetValue(MaxPageCountProperty, value);
        }

        public int PageIndex
        {
            get => (int)GetValue(PageIndexProperty);
            set => SetValue(PageIndexProperty, value);
        }

        public bool IsJumpEnabled
        {
            get => (bool)GetValue(IsJumpEnabledProperty);
            set => SetValue(IsJumpEnabledProperty, value);
        }

        private void MoveTo(int page)
        {
            page = Math.Max(1, Math.Min(MaxPageCount, page));
            if (page == PageIndex) return;
            PageIndex = page;
            PageUpdated?.Invoke(this, new FunctionEventArgs<int>(page));
        }

        private void Refresh()
        {
            pages.Text = $"{PageIndex} / {Math.Max(1, MaxPageCount)}";
            previous.IsEnabled = PageIndex > 1;
            next.IsEnabled = PageIndex < MaxPageCount;
            jump.Visibility = go.Visibility = IsJumpEnabled ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
