// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (CommonOpenFileDialog, CommonFileDialogResult): hands on to the
// WinForms FolderBrowserDialog when picking folders, else to the WinForms OpenFileDialog, owned by the WPF window.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult { None, Ok, Cancel }

	public class CommonOpenFileDialog
	{
		public bool IsFolderPicker { get; set; }
		public bool Multiselect { get; set; }
		public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();

		public CommonFileDialogResult ShowDialog(System.Windows.Window owner)
		{
			IWin32Window ownerHandle = owner == null ? null : new Owner(new WindowInteropHelper(owner).Handle);
			DialogResult result;
			if (IsFolderPicker)
			{
				using var dialog = new FolderBrowserDialog { Multiselect = Multiselect };
				result = dialog.ShowDialog(ownerHandle);
				if (result == DialogResult.OK) FileNames = dialog.SelectedPaths;
			}
			else
			{
				using var dialog = new OpenFileDialog { Multiselect = Multiselect };
				result = dialog.ShowDialog(ownerHandle);
				if (result == DialogResult.OK) FileNames = dialog.FileNames;
			}
			return result == DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
		}

		private sealed class Owner : IWin32Window
		{
			public Owner(IntPtr handle) { Handle = handle; }
			public IntPtr Handle { get; }
		}
	}
}
