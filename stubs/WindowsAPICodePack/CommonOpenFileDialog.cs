// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (CommonOpenFileDialog, CommonFileDialogResult): a folder picker
// (the only use the program makes of it) that hands on to the WinForms FolderBrowserDialog, owned by the WPF window.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WindowInteropHelper = System.Windows.Interop.WindowInteropHelper;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
	public enum CommonFileDialogResult { Ok, Cancel }

	public class CommonOpenFileDialog
	{
		public bool IsFolderPicker { get; set; }
		public bool Multiselect { get; set; }
		public IEnumerable<string> FileNames { get; private set; } = Array.Empty<string>();

		public CommonFileDialogResult ShowDialog(System.Windows.Window owner)
		{
			if (!IsFolderPicker) throw new NotSupportedException("Only folders can be picked");
			using var dialog = new FolderBrowserDialog { Multiselect = Multiselect };
			if (dialog.ShowDialog(owner == null ? null : new Owner(new WindowInteropHelper(owner).Handle)) != DialogResult.OK)
				return CommonFileDialogResult.Cancel;
			FileNames = dialog.SelectedPaths;
			return CommonFileDialogResult.Ok;
		}

		private sealed class Owner : IWin32Window
		{
			public Owner(IntPtr handle) { Handle = handle; }
			public IntPtr Handle { get; }
		}
	}
}
