/*
 * A Freezable that holds a single object in its Data dependency property, so XAML can give it a
 * value through a binding and reach that value from elsewhere, such as a resource.
 */
using System.Windows;

namespace SelroTor.Behaviors
{
	///Used to bind to the DataContext of the window
	public class BindingProxy : Freezable
	{
		/// <summary>
		/// Freezable needs this factory to make new instances when it clones or freezes.
		/// </summary>
		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
	}
}
