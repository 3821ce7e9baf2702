/*
 * Exposes a TextBox caret position as the attached CaretIndex, which binds two-way by default.
 * Turning BindCaretIndex on subscribes to SelectionChanged, which copies the caret position into
 * CaretIndex, so a bound source follows the caret. Writing CaretIndex from the source moves the
 * caret through OnCaretIndexChanged.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace SelroTor.Behaviors
{
    public static class TextBoxCaretIndexBinding
    {
        // 附加属性：CaretIndex
        public static readonly DependencyProperty CaretIndexProperty =
            DependencyProperty.RegisterAttached(
                "CaretIndex",
                typeof(int),
                typeof(TextBoxCaretIndexBinding),
                new FrameworkPropertyMetadata(
                0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, // 重要：默认双向绑定
                new PropertyChangedCallback(OnCaretIndexChanged)));

        /// <summary>
        /// The accessors are typed to TextBox, so from XAML the properties can be set only on text
        /// boxes.
        /// </summary>
        public static int GetCaretIndex(TextBox textBox) =>
            (int)textBox.GetValue(CaretIndexProperty);

        public static void SetCaretIndex(TextBox textBox, int value) =>
            textBox.SetValue(CaretIndexProperty, value);

        private static void OnCaretIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                // 外部修改 CaretIndex 后，同步到 TextBox
                textBox.CaretIndex = (int)e.NewValue;
            }
        }

        // 附加属性：启用双向绑定
        public static readonly DependencyProperty BindCaretIndexProperty =
            DependencyProperty.RegisterAttached(
                "BindCaretIndex",
                typeof(bool),
                typeof(TextBoxCaretIndexBinding),
                new PropertyMetadata(false, OnBindCaretIndexChanged));

        public static bool GetBindCaretIndex(TextBox textBox) =>
            (bool)textBox.GetValue(BindCaretIndexProperty);

        public static void SetBindCaretIndex(TextBox textBox, bool value) =>
            textBox.SetValue(BindCaretIndexProperty, value);

        private static void OnBindCaretIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                // The callback runs only when the value actually changes, so setting true twice
                // does not subscribe twice.
                if ((bool)e.NewValue)
                {
                    // 绑定时监听选择变化
                    textBox.SelectionChanged += TextBox_SelectionChanged;
                }
                else
                {
                    textBox.SelectionChanged -= TextBox_SelectionChanged;
                }
            }
        }

        private static void TextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The flag is checked again, so a box whose flag is false leaves CaretIndex alone.
            if (sender is TextBox textBox && GetBindCaretIndex(textBox))
            {
                // 将当前光标位置同步到附加属性
                SetCaretIndex(textBox, textBox.CaretIndex);
            }
        }
    }
}
