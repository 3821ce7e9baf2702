// Stand-in for HandyControl's PopupWindow: a window that shows one element as its content and sizes itself to it.
using System.Windows;

namespace HandyControl.Controls
{
    public class PopupWindow : Window
    {
        public PopupWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>
        /// The element the window shows.
        /// </summary>
        public FrameworkElement PopupElement
        {
            get => Content as FrameworkElement;
            set => Content = value;
        }
    }
}
