using System.Windows.Controls;

namespace CalvoLio.UserControls {
	public partial class TimeControl : UserControl {
		/// <summary>
		/// Sets itself as DataContext of its content so bindings in the XAML resolve against this
		/// control's own members, while bindings set on the control itself use its parent's.
		/// </summary>
		public TimeControl() {
			InitializeComponent();
			((System.Windows.FrameworkElement)this.Content).DataContext = this;
		}
	}
}
