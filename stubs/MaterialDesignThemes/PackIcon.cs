// Stand-in for MaterialDesignThemes' PackIcon: a control naming one icon of the set by its kind; it draws nothing, the icon shapes being the library's.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icons the admin IDE names.
    /// </summary>
    public enum PackIconKind
    {
        FolderOpen,
        FolderRemove
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
