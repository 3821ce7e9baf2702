/*
 * A horizontal strip of a "<" button, a "current / total" text and a ">" button. Clicks go through
 * GoTo, which keeps the page within 1 to TotalPages and raises PageChanging. It sets CurrentPage
 * only when no handler refused. A change to either property runs a callback that refreshes the
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using XvisualControls.Args;

namespace XvisualControls.Controls
{
    /// <summary>
    /// Previous and next buttons with the page number. PageChanging is raised before CurrentPage
    /// changes, and the page stays when a handler refuses.
    /// </summary>
    public class Pager : StackPanel
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage), typeof(int), typeof(Pager),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, _) => ((Pager)d).UpdateText()));

        public static readonly DependencyProperty TotalPagesProperty = DependencyProperty.Register(
            nameof(TotalPages), typeof(int), typeof(Pager), new PropertyMetadata(0, (d, _) => ((Pager)d).UpdateText()));

        private readonly TextBlock pageText = new() { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };

        public Pager()
        {
            Orientation = Orientation.Horizontal;
            var prev = new Button { Content = "<" };
            var next = new Button { Content = ">" };
            prev.Click += (_, _) => GoTo(CurrentPage - 1);
            next.Click += (_, _) => GoTo(CurrentPage + 1);
            Children.Add(prev);
            Children.Add(pageText);
            Children.Add(next);
            // Property change callbacks do not run for default values. Without this call, the text
            // would stay empty until a property changed.
            UpdateText();
        }

        public int CurrentPage
        {
            get => (int)GetValue(CurrentPageProperty);
            set => SetValue(CurrentPageProperty, value);
        }

        public int TotalPages
        {
            get => (int)GetValue(TotalPagesProperty);
            set => SetValue(TotalPagesProperty, value);
        }

        public event EventHandler<PageChangingEventArgs> PageChanging;

        private void GoTo(int page)
        {
            // With the defaults (TotalPages 0), both buttons do nothing. On page 3 of 3, the next
            // button asks for page 4 and is ignored. Setting CurrentPage directly skips both this
            // check and PageChanging.
            if (page < 1 || page > TotalPages || page == CurrentPage)
                return;

            var args = new PageChangingEventArgs(CurrentPage, page);
            PageChanging?.Invoke(this, args);
            if (args.AllowChange)
                CurrentPage = page;
        }

        private void UpdateText()
        {
            pageText.Text = $"{CurrentPage} / {TotalPages}";
        }
    }
}
