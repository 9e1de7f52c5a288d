/*
 * Edits the list of folders that are watched for automatic upload. The saved locations are copied
 * into MonitoredFolderPaths, and MonitoredFolders is rebuilt from them as display rows. The add
 * and remove commands change only the path list and then rebuild the rows. Adding a folder checks
 * it against an existing remote folder with the same name and against monitored folders that nest
 * with it. OK saves the list, clears the depth-error records, restarts monitoring on a pool thread
 * and then closes; the window's bounds are restored on load and saved on close.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using CalvoLio.Data;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;

namespace CalvoLio.Windows
{
    using Snowplow = CalvoLio.Utils.Snowplow;

    /// <summary>
    /// Interaction logic for AutoUploadSettingsDialog.xaml
    /// </summary>
    public partial class AutoUploadSettingsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound rows derived from MonitoredFolderPaths; RebuildMonitoredFolderRows clears and
        /// refills them, so changes belong in the path list, not here.
        /// </summary>
        public ObservableCollectionEx<FolderRow> MonitoredFolders { get; } = new ObservableCollectionEx<FolderRow>();
        public List<string> MonitoredFolderPaths = new List<string>();
        /// <summary>
        /// A static object, so every dialog instance shares one lock;
        /// EnableCollectionSynchronization lets WPF reach MonitoredFolders from other threads under
        /// it.
        /// </summary>
        private static readonly object _itemsLock = new object();

        public event PropertyChangedEventHandler PropertyChanged;

        public AutoUploadSettingsDialog()
        {
            var monitoredFolders = AppSettings.GetInstance().AutoUploadLocations;
            if (monitoredFolders != null)
            {
                foreach (var path in monitoredFolders)
                    MonitoredFolderPaths.Add(path);
            }
            RebuildMonitoredFolderRows();
            InitializeComponent();
            BindingOperations.EnableCollectionSynchronization(MonitoredFolders, _itemsLock);
            DataContext = this;
            // SourceInitialized fires once the native window handle exists, which hiding the
            // minimize button needs.
            SourceInitialized += (x, y) =>
            {
                ShellUtils.HideMinimizeButton(this);
            };
            ShowInTaskbar = false;
            Snowplow.Settings();
        }

        /// <summary>
        /// The getter builds a new DelegateCommand on every read.
        /// </summary>
        public System.Windows.Input.ICommand AddFolderCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () => {
                    return true;
                },

                CommandAction = () =>
                {

                    var dialog = new CommonOpenFileDialog();
                    dialog.IsFolderPicker = true;
                    dialog.Multiselect = true;
                    if (dialog.ShowDialog(this) == CommonFileDialogResult.Ok)
                    {
                        // Resolves the remote destination: the saved AutoUploadFolderUri if the
                        // database still has it, otherwise the folder named by the
                        // "autoupload_folder" resource under the first stored user.
                        SmugFolder folderLocation = null;
                        using (var db = new DatabaseContext())
                        {
                            string existingFolderLocation = AppSettings.GetInstance().AutoUploadFolderUri;
                            if (existingFolderLocation != null)
                                folderLocation = db.GetFolder(existingFolderLocation);
                            if (folderLocation == null)
                            {
                                var users = db.GetUsers();
                                folderLocation = db.GetFolder(users[0].Uri, Application.Current.TryFindResource("autoupload_folder") as string);
                            }
                        }
                        var illegalFolders = new List<string>();
                        // Each picked folder raises its own analytics event, even one that is
                        // later rejected.
                        foreach (var folder in dialog.FileNames)
                        {
                            Snowplow.AddAutoUploadLocation();
                            // The name clash is checked only when a destination was found; a clash
                            // is matched by the folder's last path segment, for example "2020" for
                            // C:\Photos\2020.
                            if (folderLocation != null)
                            {
                                bool folderExists = false;
                                using (var db = new DatabaseContext())
                                    folderExists = db.GetFolder(folderLocation.Uri, GetFolderName(folder)) != null;
                                if (folderExists)
                                {
                                    var result = CenteredMessageBox.Show(this, string.Format((string)FindResource("autoupload_existing_name"), GetFolderName(folder), folder), (string)FindResource("app_name"), MessageBoxButton.YesNo);
                                    if (result == MessageBoxResult.No)
                                    {
                                        illegalFolders.Add(folder);
                                        Snowplow.AddToExistingLocation(Snowplow.AddToExistingAnswer.NO);
                                        // A declined folder skips the nesting checks and is
                                        // dropped in the merge below.
                                        continue;
                                    }
                                    else
                                        Snowplow.AddToExistingLocation(Snowplow.AddToExistingAnswer.YES);
                                }
                            }
                            // Picked folders are compared only with already monitored paths, not
                            // with each other.
                            foreach (var monitoredFolder in MonitoredFolderPaths)
                            {
                                // An identical path is no conflict; the Contains check in the
                                // merge keeps it from being added twice.
                                if (monitoredFolder == folder)
                                    continue;
                                // Here the picked folder is the parent. With C:\Photos\2020
                                // monitored and C:\Photos picked, the monitored child is marked
                                // for removal and the new parent is kept.
                                if (IsInsideFolder(monitoredFolder, folder))
                                {
                                    CenteredMessageBox.Show(this, string.Format((string)FindResource("autoupload_redundant_parent"), GetFolderName(folder), GetFolderName(monitoredFolder)), (string)FindResource("app_name"), MessageBoxButton.OK);
                                    illegalFolders.Add(monitoredFolder);
                                    Snowplow.AddParentLocation();
                                }
                                else if (IsInsideFolder(folder, monitoredFolder))
                                {
                                    CenteredMessageBox.Show(this, string.Format((string)FindResource("autoupload_redundant_child"), GetFolderName(folder), GetFolderName(monitoredFolder)), (string)FindResource("app_name"), MessageBoxButton.OK);
                                    illegalFolders.Add(folder);
                                    Snowplow.AddChildLocation();
                                }
                            }
                        }
                        // Merges the old and new paths without duplicates, then removes every
                        // rejected path, whether a declined pick or a superseded child.
                        var newFolders = new List<string>(MonitoredFolderPaths);
                        foreach (var folder in dialog.FileNames)
                        {
                            if (!newFolders.Contains(folder))
                                newFolders.Add(folder);
                        }
                        foreach (var folder in illegalFolders)
                        {
                            newFolders.Remove(folder);
                        }
                        newFolders.Sort();
                        // Refills the same list instance instead of replacing it, so anything
                        // holding MonitoredFolderPaths keeps seeing the current contents.
                        MonitoredFolderPaths.Clear();
                        foreach (var folder in newFolders)
                        {
                            MonitoredFolderPaths.Add(folder);
                        }
                        RefreshFolders();
                    }
                }
            };

        public System.Windows.Input.ICommand RemoveFolderCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () =>
                {
                    // ListView is the named list control; removal is enabled only while rows are
                    // selected.
                    return ListView.SelectedItems.Count > 0;
                },

                CommandAction = () =>
                {
                    // Only paths are removed inside the loop. The rows are rebuilt after it, so
                    // SelectedItems is not changed while it is being enumerated.
                    foreach (FolderRow row in ListView.SelectedItems)
                    {
                        MonitoredFolderPaths.Remove(row.Path);
                        Snowplow.RemoveAutoUploadLocation();
                    }
                    RefreshFolders();
                }
            };

        /// <summary>
        /// Returns the last path segment, which is empty for a drive root such as C:\.
        /// </summary>
        private string GetFolderName(string path)
        {
            return System.IO.Path.GetFileName(path);
        }

        /// <summary>
        /// Trimming the separator and then adding one back means C:\Photos2 is not counted as
        /// inside C:\Photos, and a parent given as C:\Photos\ matches the same way. The comparison
        /// is case-sensitive, and a path never counts as inside itself.
        /// </summary>
        private static bool IsInsideFolder(string path, string parent)
        {
            return path.StartsWith(parent.TrimEnd('\\') + "\\");
        }

        /// <summary>
        /// A missing folder takes precedence over a recorded depth error. A row with either error
        /// shows the path and its message on two lines, with the error icon.
        /// </summary>
        public void RebuildMonitoredFolderRows()
        {
            MonitoredFolders.Clear();
            var errorFolders = AppSettings.GetInstance().FolderDepthErrorLocations;
            foreach (var path in MonitoredFolderPaths)
            {
                string errorType = null;
                if (!Directory.Exists(path))
                    errorType = "autoupload_foldermissing";
                else if (errorFolders != null && errorFolders.Contains(path))
                    errorType = "autoupload_folderdepth";
                var label = path;
                if (errorType != null)
                    label = path + "\n" + (string)FindResource(errorType);
                MonitoredFolders.Add(new FolderRow { Path = path, Label = label,
                    ImageData = errorType != null ? (System.Windows.Media.Imaging.BitmapImage)FindResource("icon_error") : (System.Windows.Media.Imaging.BitmapImage)FindResource("icon_windows_folder")
                });
            }
        }

        public void RefreshFolders()
        {
            RebuildMonitoredFolderRows();
            // Raises PropertyChanged with the name of MonitoredFolders, taken from the expression,
            // so the binding re-reads the collection.
            OnPropertyChanged(AppUtils.GetPropertyName<ObservableCollectionEx<FolderRow>>(() => MonitoredFolders));
        }

        public System.Windows.Input.ICommand OKCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () =>
                {
                    return true;
                },

                CommandAction = () =>
                {
                    // The wait cursor stays until the background restart below has finished.
                    var waiter = new WaitCursor(this);

                    var folderList = new List<string>();
                    // The settings get their own copy, so later edits to MonitoredFolderPaths do
                    // not reach the saved list.
                    folderList.AddRange(MonitoredFolderPaths);
                    AppSettings.GetInstance().AutoUploadLocations = folderList;
                    AppSettings.GetInstance().FolderDepthErrorLocations = new List<string>();     // Give new locations a chance to upload in case the user forgot to upgrade in between
                    AppSettings.GetInstance().Save();

                    // The monitoring restart runs off the UI thread; a failure is only logged, and
                    // the dialog still closes with a true result.
                    ThreadPool.QueueUserWorkItem(delegate
                    {
                        try
                        {
                            UploadUtils.RestartAutoUploadMonitoring();
                        }
                        catch (Exception e)
                        {
                            SmugLog.GetLogger().LogError(e);
                        }

                        // Disposing the cursor and setting DialogResult touch the window, so they
                        // are marshalled back to its dispatcher.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate () {
                            waiter.Dispose();
                            DialogResult = true;
                        });
                    });
                }
            };

        public System.Windows.Input.ICommand CancelCommand =>
            new DelegateCommand
            {
                CanExecuteFunc = () =>
                {
                    return true;
                },

                CommandAction = () =>
                {
                    // Closes the dialog without saving; changes exist only in this instance's
                    // lists.
                    DialogResult = false;
                }
            };

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var appSettings = AppSettings.GetInstance();
            // An X of -1 means no bounds have been saved yet, so the default placement is kept;
            // saved bounds are then pulled back onto a visible screen.
            if (appSettings.AutoUploadWindowX != -1)
            {
                Left = appSettings.AutoUploadWindowX;
                Top = appSettings.AutoUploadWindowY;
                Width = appSettings.AutoUploadWindowWidth;
                Height = appSettings.AutoUploadWindowHeight;
                WindowUtils.EnsureWindowFitsScreen(this);
            }
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            // Bounds are not saved while minimized, because the minimized position and size do not
            // describe the normal window.
            if (WindowState != WindowState.Minimized)
            {
                var appSettings = AppSettings.GetInstance();
                appSettings.AutoUploadWindowX = Left;
                appSettings.AutoUploadWindowY = Top;
                appSettings.AutoUploadWindowWidth = Width;
                appSettings.AutoUploadWindowHeight = Height;
                appSettings.Save();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null check covers the case where no binding has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
