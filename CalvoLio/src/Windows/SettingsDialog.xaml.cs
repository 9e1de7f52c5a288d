/*
 * Runs the settings window for auto-upload folders, the upload bandwidth limit and the daily
 * auto-upload time window. The constructor copies values from the AppSettings singleton into
 * private fields and into the time controls. The add and remove commands edit MonitoredFolderPaths
 * and then rebuild the bound MonitoredFolders rows from it. The OK command checks the bandwidth
 * and time inputs and writes everything back to AppSettings, reporting errors through the
 * INotifyDataErrorInfo members. It then saves, resets failed uploads and restarts monitoring on a
 * pool thread, and closes the window on the UI thread.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using CalvoLio.Data;
using CalvoLio.Library;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Properties;
using CalvoLio.Queue;
using CalvoLio.UserControls;
using CalvoLio.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Threading;

namespace CalvoLio.Windows
{
	using Snowplow = CalvoLio.Utils.Snowplow;

	/// <summary>
	/// Interaction logic for SettingsDialog.xaml
	/// </summary>
	public partial class SettingsDialog : Window, INotifyPropertyChanged, INotifyDataErrorInfo
	{   	
		/// <summary>
		/// Lock handed to EnableCollectionSynchronization so WPF can read MonitoredFolders while it
		/// changes on other threads. Being static, one lock is shared by all instances of the
		/// dialog.
		/// </summary>
		private static readonly object _itemsLock = new object();
		/// <summary>
		/// Rows bound to the ListView. They are cleared and rebuilt by RebuildMonitoredFolderRows,
		/// never edited in place.
		/// </summary>
		public ObservableCollectionEx<FolderRow> MonitoredFolders { get; } = new ObservableCollectionEx<FolderRow>();
		/// <summary>
		/// This is the source list. MonitoredFolders rows are rebuilt from it on every change, so
		/// edits to the rows themselves are lost except UploadRAW, which carries over and is read
		/// back on OK.
		/// </summary>
		public List<string> MonitoredFolderPaths = new List<string>();

		/// <summary>
		/// These backing fields are read directly by the OK command, not through the properties.
		/// </summary>
		private bool _limitBandwidth;
		/// <summary>
		/// Bandwidth limit in KB, held as text; empty when no positive limit is stored.
		/// </summary>
		private string _bandwidthLimit = "";
		private bool _limitAutoUploadTime;

		/// <summary>
		/// Maps a property name to its error messages. Only BandwidthLimit ever gets an entry.
		/// </summary>
		private Dictionary<string, List<string>> _errors = new Dictionary<string, List<string>>();
			
		/// <summary>
		/// The fields are filled before InitializeComponent, and DataContext is set after it, so
		/// the bindings read the loaded values when they attach.
		/// </summary>
		public SettingsDialog()
		{	
			AppSettings appSettings = AppSettings.GetInstance();
			List<string> autoUploads = appSettings.AutoUploadLocations;

			// A null stored list gives an empty folder list.
			if (autoUploads != null)
			{
				foreach (string path in autoUploads)
				{
					MonitoredFolderPaths.Add(path);
				}
			}
			// No rows exist yet, so the RAW choices come only from the stored list of RAW-disabled
			// locations.
			RebuildMonitoredFolderRows();

			_limitBandwidth = appSettings.LimitUploadBandwidth;
			// The stored limit is in bytes and is shown in KB. Integer division drops any
			// remainder, so a stored value below one KB shows as empty.
			long limit = appSettings.UploadBandwidthLimit / Constants.KB;
			if (limit <= 0)
			{	
				_bandwidthLimit = "";
			}
			else
			{
				_bandwidthLimit = limit.ToString();
			}

			_limitAutoUploadTime = appSettings.LimitAutoUploadTime;

			InitializeComponent();

			BindingOperations.EnableCollectionSynchronization(MonitoredFolders, _itemsLock);
			
			this.DataContext = this;

			// The shell helper runs on SourceInitialized because the native window handle exists
			// only from that point.
			SourceInitialized += (x, y) =>
			{
				ShellUtils.HideMinimizeButton(this);
			};

			ShowInTaskbar = false;

			// Sizes the columns from the list width. If no RAW types are supported, the RAW column
			// gets width 0 and the path column gets width minus 10. Otherwise the split is two
			// thirds and one third, each less 5: a width of 600 gives 395 and 195.
			this.SizeChanged += new SizeChangedEventHandler((object s, SizeChangedEventArgs e) =>
			{
				double width = ListView.ActualWidth;

				if (width > 0)
				{
					int adjustment = 10;

					if (Constants.GetSupportedRAWs(AppSettings.GetInstance().UploadLimits).Length == 0)
					{
						(ListView.View as GridView).Columns[0].Width = width - adjustment;
						(ListView.View as GridView).Columns[1].Width = 0;
					}
					else
					{
						(ListView.View as GridView).Columns[0].Width = (Math.Ceiling((width / 3) * 2)) - (adjustment / 2);
						(ListView.View as GridView).Columns[1].Width = (Math.Ceiling(width / 3)) - (adjustment / 2);
					}
				}
			});

			// AM or PM
			if (appSettings.AutoUploadStartTimeHours >= 12)
			{
				// Converts the stored 24-hour value to 12-hour form: 12 stays 12 PM and 13 to 23
				// lose 12, so 15 shows as 3 PM. The AM branch leaves the AM/PM text as the control
				// already has it, and hour 0 shows as 12.
				StartTime.AMPMValues.Text = Properties.Resources.settings_pm;
				if (appSettings.AutoUploadStartTimeHours == 12)
				{
					StartTime.HourValues.Text = appSettings.AutoUploadStartTimeHours.ToString();
				}
				else
				{
					StartTime.HourValues.Text = (appSettings.AutoUploadStartTimeHours - 12).ToString();
				}
			}
			else
			{
				if (appSettings.AutoUploadStartTimeHours == 0)
				{
					StartTime.HourValues.Text = "12";
				}
				else
				{
					StartTime.HourValues.Text = appSettings.AutoUploadStartTimeHours.ToString();
				}
			}
			// Zero minutes are shown as "00" and any other minute as a plain number, so 5 shows as
			// "5". The OK command checks for "00" to read it back.
			if (appSettings.AutoUploadStartTimeMinutes == 0)
			{
				StartTime.MinuteValues.Text = "00";
			}
			else
			{
				StartTime.MinuteValues.Text = appSettings.AutoUploadStartTimeMinutes.ToString();
			}
			// End time uses the same 24-to-12-hour conversion as the start time.
			if (appSettings.AutoUploadEndTimeHours >= 12)
			{
				EndTime.AMPMValues.Text = Properties.Resources.settings_pm;
				if (appSettings.AutoUploadEndTimeHours == 12)
				{
					EndTime.HourValues.Text = appSettings.AutoUploadEndTimeHours.ToString();
				}
				else
				{
					EndTime.HourValues.Text = (appSettings.AutoUploadEndTimeHours - 12).ToString();
				}
			}
			else
			{
				if (appSettings.AutoUploadEndTimeHours == 0)
				{
					EndTime.HourValues.Text = "12";
				}
				else
				{
					EndTime.HourValues.Text = appSettings.AutoUploadEndTimeHours.ToString();
				}
			}
			if (appSettings.AutoUploadEndTimeMinutes == 0)
			{
				EndTime.MinuteValues.Text = "00";
			}
			else
			{
				EndTime.MinuteValues.Text = appSettings.AutoUploadEndTimeMinutes.ToString();
			}

			Snowplow.Settings();
		}

		/// <summary>
		/// Add a folder command
		/// </summary>
		public ICommand AddFolderCommand
		{
			// Each read of the property builds a new DelegateCommand.
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => { return true; },
					CommandAction = () =>
					{
						// Folder picker that allows several folders to be chosen at once.
						CommonOpenFileDialog dialog = new CommonOpenFileDialog();
						dialog.IsFolderPicker = true;
						dialog.Multiselect = true;

						if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
						{
							// Finds the remote target folder, first by the stored
							// AutoUploadFolderUri in the local database. If that fails, it looks
							// for the folder named by autoupload_folder under the first user.
							SmugFolder autoFolder = null;
					
							using (DatabaseContext context = new DatabaseContext())
							{
								string autoFolderUri = AppSettings.GetInstance().AutoUploadFolderUri;
								if (autoFolderUri != null)
								{
									autoFolder = context.GetFolder(autoFolderUri);
								}
								
								if (autoFolder == null)
								{
									List<SmugUser> users = context.GetUsers();
									autoFolder = context.GetFolder(users[0].Uri, 
										                       Properties.Resources.autoupload_folder);
								}
							}

							// Gathers newly chosen paths the user turns down, plus any new or
							// existing paths found nested inside another.
							List<string> rejectedPaths = new List<string>();
					
							foreach (string path in dialog.FileNames)
							{
								// Counted once per chosen path, before any checks.
								Snowplow.AddAutoUploadLocation();

								if (autoFolder != null)
								{
									// If the target folder already has a child with the same leaf
									// name, the user is asked. Answering No rejects the path and
									// skips the nesting checks for it.
									bool existingLocation = false;

									using (DatabaseContext context = new DatabaseContext())
									{
										// See if we're already monitoring this folder and it's been uploaded, warn user
										existingLocation = (context.GetFolder(autoFolder.Uri, GetFolderName(path)) != null);
									}

									if (existingLocation)
									{
										MessageBoxResult result = CenteredMessageBox
											.Show(this, String.Format(Properties.Resources.autoupload_existing_name, GetFolderName(path), path), 
									        Properties.Resources.app_name, 
									        System.Windows.MessageBoxButton.YesNo);

										if (result == MessageBoxResult.No)
										{
											rejectedPaths.Add(path);

											Snowplow.AddToExistingLocation(Snowplow.AddToExistingAnswer.NO);
											continue;
										}
										else
										{
											Snowplow.AddToExistingLocation(Snowplow.AddToExistingAnswer.YES);
										}
									}
								}

								// Only do the following check if they're not specifically overriding an existing upload location
								foreach (string exPath in MonitoredFolderPaths)
								{
									// Does this look like a child folder?
									if (exPath.StartsWith(path.TrimEnd('\\') + "\\") && !exPath.Equals(path))
									{
										// An existing path lies inside the new one, so the
										// existing child is dropped. For example, C:\Photos\2020
										// is rejected when C:\Photos is added. Adding the trailing
										// backslash keeps C:\Photo from matching C:\Photos.
										CenteredMessageBox
											.Show(this, String.Format(Properties.Resources.autoupload_redundant_parent, GetFolderName(path), GetFolderName(exPath)), 
									        Properties.Resources.app_name, 
									        System.Windows.MessageBoxButton.OK);

										rejectedPaths.Add(exPath);
										Snowplow.AddParentLocation();
									}
									// Does this look like a parent folder?
									else if (path.StartsWith(exPath.TrimEnd('\\') + "\\") && !path.Equals(exPath))
									{
										// The new path lies inside an existing one, so the new
										// path is rejected. For example, adding C:\Photos\2020
										// while C:\Photos is monitored.
										CenteredMessageBox
											.Show(this, String.Format(Properties.Resources.autoupload_redundant_child, GetFolderName(path), GetFolderName(exPath)), 
									        Properties.Resources.app_name, 
									        System.Windows.MessageBoxButton.OK);

										rejectedPaths.Add(path);
										Snowplow.AddChildLocation();
									}
								}
							}

							// Merges the lists: the current paths are copied, each new choice is
							// added once, and only then are rejected paths removed. Removing after
							// adding keeps a rejected new path out of the result.
							var newMonitoredFolders = new List<string>(MonitoredFolderPaths);

							foreach (string path in dialog.FileNames)
							{
								if (!newMonitoredFolders.Contains(path))
								{
									newMonitoredFolders.Add(path);
								}
							}

							foreach (string path in rejectedPaths)
							{
								newMonitoredFolders.Remove(path);
							}

							// Sort folders alphabetically
							newMonitoredFolders.Sort();

							// Replace folders
							MonitoredFolderPaths.Clear();
							foreach (string path in newMonitoredFolders)
							{
								MonitoredFolderPaths.Add(path);
							}

							// Rebuilds the rows from the new path list and tells the binding to
							// refresh.
							RefreshFolders();	
						}
					}
				};
			}
		}

		/// <summary>
		/// Remove a folder command
		/// </summary>
		public ICommand RemoveFolderCommand
		{
			get
			{
				// Can run only while at least one row is selected.
				return new DelegateCommand
				{
					CanExecuteFunc = () => { return ListView.SelectedItems.Count > 0; },
					CommandAction = () =>
					{
						// Removes only from the path list, so SelectedItems is not changed while
						// it is enumerated. The rows are rebuilt afterwards.
						foreach (FolderRow row in ListView.SelectedItems)
						{
							MonitoredFolderPaths.Remove(row.Path);

							Snowplow.RemoveAutoUploadLocation();
						}

						RefreshFolders();
					}
				};
			}
		}

		private string GetFolderName(string path)
		{
			return Path.GetFileName(path);
		}

		/// <summary>
		/// Returns the stored RAW-disabled locations, each mapped to false. A path missing from the
		/// map is treated as enabled by RebuildMonitoredFolderRows.
		/// </summary>
		public Dictionary<string, bool> GetLocationRAWSupport()
		{
			Dictionary<string, bool> map = new Dictionary<string, bool>();

			List<string> disabled = AppSettings.GetInstance().AutoUploadRAWDisabledLocations;

			if (disabled != null)
			{
				foreach (string path in disabled)
				{
					map.Add(path, false);
				}
			}

			return map;
		}

		/// <summary>
		/// Rebuilds every row from MonitoredFolderPaths, with a status message and an icon for
		/// each.
		/// </summary>
		public void RebuildMonitoredFolderRows()
		{
			// Rows already shown keep their RAW choice, which is saved only on OK.
			Dictionary<string, bool> rawSupport = GetLocationRAWSupport();
			foreach (FolderRow row in MonitoredFolders)
			{
				rawSupport[row.Path] = row.UploadRAW;
			}
			// Cleared only after the current rows' RAW choices have been copied.
			MonitoredFolders.Clear();

			List<string> folderDepthErrors = AppSettings.GetInstance().FolderDepthErrorLocations;

			foreach (string path in MonitoredFolderPaths)
			{
				String message = null;

				// Folder missing
				if (!Directory.Exists(path))
				{
					// A missing folder takes precedence over a folder-depth error. Either message
					// goes on a second label line and switches the icon to the error icon.
					message = Properties.Resources.autoupload_foldermissing;
				}
				else if (folderDepthErrors != null && folderDepthErrors.Contains(path))
				{
					message = Properties.Resources.autoupload_folderdepth;
				}

				String label = path;
				if (message != null)
				{
					label = path + "\n" + message;
				}

				// A path with no recorded choice defaults to uploading RAW files.
				bool uploadRAW;
				if (!rawSupport.TryGetValue(path, out uploadRAW))
				{
					uploadRAW = true;
				}

				MonitoredFolders.Add(new FolderRow { Path=path, Label=label, 
					ImageData = message != null ? (BitmapImage) this.FindResource("icon_error") 
														       : (BitmapImage)this.FindResource("icon_windows_folder"), 
					                               UploadRAW=uploadRAW});
			}
		}

		/// <summary>
		/// Used after every change to the path list, so the rows never lag behind it.
		/// </summary>
		public void RefreshFolders()
		{
			RebuildMonitoredFolderRows();
			OnPropertyChanged(AppUtils.GetPropertyName(()=>MonitoredFolders));
		}

		#region Input validation
		public bool LimitBandwidth
		{
			get
			{
				return _limitBandwidth;
			}
			set
			{
				// Notifies only on a real change. Turning the limit on moves focus to the limit
				// box so a value can be typed.
				if (_limitBandwidth != value)
				{
					_limitBandwidth = value;
					OnPropertyChanged(AppUtils.GetPropertyName(()=>LimitBandwidth));
					
					if (_limitBandwidth)
					{
						LimitTextBox.Focus();
					}
				}
			}
		}

		public string BandwidthLimit
		{
			get
			{
				return _bandwidthLimit;
			}
			set
			{
				// The setter raises no change notification and does no checking; the value is
				// checked only in the OK command.
				_bandwidthLimit = value;
			}
		}

		public bool LimitAutoUploadTime
		{
			get
			{
				return _limitAutoUploadTime;
			}
			set
			{
				if (_limitAutoUploadTime != value)
				{
					_limitAutoUploadTime = value;
					OnPropertyChanged(AppUtils.GetPropertyName(()=>LimitAutoUploadTime));
				}
			}
		}

		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

		/// <summary>
		/// Returns null when the property has no errors.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (_errors.ContainsKey(propertyName))
			{
				return _errors[propertyName];
			}

			return null;
		}
		public bool HasErrors
		{
			get { return _errors.Count > 0; }
		}

		/// <summary>
		/// Replaces any earlier messages for the property with just this one.
		/// </summary>
		public void SetError(string propertyName, string error)
		{
			_errors[propertyName] = new List<string> { error };
			NotifyErrorsChanged(propertyName);
		}

		public void ClearError(string propertyName)
		{
			// ErrorsChanged is raised only when an entry was actually removed.
			if (_errors.ContainsKey(propertyName))
			{
				_errors.Remove(propertyName);
				NotifyErrorsChanged(propertyName);
			}
		}

		public void ClearErrors()
		{
			// BandwidthLimit is the only property that can carry an error.
			ClearError(AppUtils.GetPropertyName(()=>BandwidthLimit));
		}

		public void NotifyErrorsChanged(string propertyName)
		{
			if (ErrorsChanged != null)
			{
				ErrorsChanged(this, new DataErrorsChangedEventArgs(propertyName));
			}
		}
		#endregion
	
		/// <summary>
		/// Save out the upload folder.
		/// </summary>
		public ICommand OKCommand
		{
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => { return true; },
					CommandAction = () =>
					{
						// Clears the previous error first, so a corrected value no longer shows as
						// invalid.
						ClearErrors();

						AppSettings settings = AppSettings.GetInstance();

						if (_limitBandwidth)
						{	
							try
							{
								// Int64.Parse throws on empty, non-numeric or out-of-range text,
								// which the catch below handles. A valid value is multiplied by
								// Constants.KB to store bytes.
								long limit = Int64.Parse(_bandwidthLimit);
								if (limit <= 0)
								{
									SetError(AppUtils.GetPropertyName(()=>BandwidthLimit), Properties.Resources.error_bandwidth_limit);

									CenteredMessageBox.Show(this, Properties.Resources.error_bandwidth_limit, Properties.Resources.app_name, MessageBoxButton.OK);

									return;
								}
								else
								{
									settings.UploadBandwidthLimit = limit * Constants.KB;
								}
							}
							catch (Exception)
							{
								// Any parse failure gets the same error and message as a
								// non-positive value, and the dialog stays open.
								SetError(AppUtils.GetPropertyName(()=>BandwidthLimit), Properties.Resources.error_bandwidth_limit);

								CenteredMessageBox.Show(this, Properties.Resources.error_bandwidth_limit, Properties.Resources.app_name, MessageBoxButton.OK);

								return;
							}
						}
						else
						{
							// Zero is stored when the limit is off; the constructor shows zero as
							// an empty box.
							settings.UploadBandwidthLimit = 0;
						}
						if (_limitAutoUploadTime)
						{
							// Converts the 12-hour input back to 24-hour form: 3 PM becomes 15, 12
							// PM stays 12, and 12 AM becomes 0.
							int tempHour = Int32.Parse(StartTime.HourValues.Text);
							if (StartTime.AMPMValues.Text.Equals(Properties.Resources.settings_pm))
							{
								if (tempHour < 12)
								{
									tempHour += 12;
								}
							}
							else
							{
								if (tempHour == 12)
								{
									tempHour = 0;
								}
							}
							int tempMinute = 0;
							// "00" means zero; any other minute text is parsed as a number.
							if (!StartTime.MinuteValues.Text.Equals("00"))
							{
								tempMinute = Int32.Parse(StartTime.MinuteValues.Text);
							}
							TimeSpan startTime = new TimeSpan(tempHour, tempMinute, 0);

							tempHour = Int32.Parse(EndTime.HourValues.Text);
							if (EndTime.AMPMValues.Text.Equals(Properties.Resources.settings_pm))
							{
								if (tempHour < 12)
								{
									tempHour += 12;
								}
							}
							else
							{
								if (tempHour == 12)
								{
									tempHour = 0;
								}
							}
							tempMinute = 0;
							if (!EndTime.MinuteValues.Text.Equals("00"))
							{
								tempMinute = Int32.Parse(EndTime.MinuteValues.Text);
							}
							TimeSpan endTime = new TimeSpan(tempHour, tempMinute, 0);

							// The only check on the time window is that start and end differ, so
							// 9:00 AM to 9:00 AM is refused. An end earlier than the start is not
							// refused here.
							if (startTime.Equals(endTime))
							{
								CenteredMessageBox.Show(this, Properties.Resources.error_time_limit, Properties.Resources.app_name, MessageBoxButton.OK);

								return;
							}
							else
							{
								settings.AutoUploadStartTimeHours = startTime.Hours;
								settings.AutoUploadStartTimeMinutes = startTime.Minutes;
								settings.AutoUploadEndTimeHours = endTime.Hours;
								settings.AutoUploadEndTimeMinutes = endTime.Minutes;
							}
						}

						// The wait cursor stays until the background work finishes; it is disposed
						// on the UI thread.
						var waiter = new WaitCursor(this);

						var locations = new List<string>();
						// Copies the paths into a new list for the settings object.
						locations.AddRange(MonitoredFolderPaths);
						settings.AutoUploadLocations = locations;

						var rawDisabledLocations = new List<string>();
						// Reads the rows, not the stored list, so checkbox changes made in this
						// session are what get saved.
						foreach (FolderRow row in MonitoredFolders)
						{
							if (!row.UploadRAW)
							{
								rawDisabledLocations.Add(row.Path);
							}
						}

						settings.AutoUploadRAWDisabledLocations = rawDisabledLocations;

						// Clear out folder depth error locations if we encounter them next time
						settings.FolderDepthErrorLocations = new List<string>();

						settings.LimitUploadBandwidth = _limitBandwidth;

						settings.LimitAutoUploadTime = _limitAutoUploadTime;

						// Saved before the background work is queued.
						settings.Save();

						// Runs off the UI thread. Errors are logged, and because the close is
						// queued after the try/catch, the dialog closes either way.
						ThreadPool.QueueUserWorkItem(delegate(object state)
							{
								try
								{
									UploadController.GetInstance().ResetTempFailed();

									// Restart any monitors
									UploadUtils.RestartAutoUploadMonitoring();
								}
								catch (Exception error)
								{
									SmugLog.GetLogger().LogError(error);
								}

								// DialogResult must be set on the UI thread. Setting it closes the
								// modal dialog, which triggers OnWindowClosing.
								this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
									(ThreadStart)delegate()
									{
										waiter.Dispose();
										DialogResult = true;
								   });
							});
					}
				};
			}
		}

		/// <summary>
		/// Cancel dialog
		/// </summary>
		public ICommand CancelCommand
		{
			get
			{
				return new DelegateCommand
				{
					CanExecuteFunc = () => { return true; },
					CommandAction = () =>
					{
						// Closes without saving the dialog's values.
						DialogResult = false;
					}
				};
			}
		}

		/// <summary>
		/// Property changed handler
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// An X of -1 means no position has been saved, so the window keeps its default placement.
		/// A saved position is kept within the screen.
		/// </summary>
		void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			AppSettings settings = AppSettings.GetInstance();
			
			if (settings.SettingsWindowX != -1)
			{
				Left = settings.SettingsWindowX;
				Top = settings.SettingsWindowY;
				Width = settings.SettingsWindowWidth;
				Height = settings.SettingsWindowHeight;

				// Ensure this is on the screen
				WindowUtils.EnsureWindowFitsScreen(this);
			}
		}

		void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Bounds are not saved while the window is minimized. They are saved on every other
			// close, including Cancel.
			if (WindowState != WindowState.Minimized)
			{
				AppSettings settings = AppSettings.GetInstance();

				settings.SettingsWindowX = Left;
				settings.SettingsWindowY = Top;
				settings.SettingsWindowWidth = Width;
				settings.SettingsWindowHeight = Height;

				settings.Save();
			}
		}

		/// <summary>
		/// Raised only when there are subscribers.
		/// </summary>
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
