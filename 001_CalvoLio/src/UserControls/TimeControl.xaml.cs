using System.Windows.Controls;

namespace CalvoLio.UserControls {
	public partial class TimeControl : UserControl {
		/// <summary>
		/// Sets itself as DataContext so bindings in the XAML resolve against this control's own
		/// members.
		/// </summary>
		public TimeControl() {
			InitializeComponent();
			this.DataContext = this;
		}
	}
}
