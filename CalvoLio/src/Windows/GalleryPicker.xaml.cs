using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalvoLio.Data;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using CalvoLio.UserControls;
using CalvoLio.Utils;

namespace CalvoLio.Windows
{
    using Snowplow = CalvoLio.Utils.Snowplow;

    /// <summary>
    /// Folder tree of the signed-in user on the left, the selected folder's folders and galleries
    /// on the right. ShowDialog() returns true with SelectedNode (the folder in the tree) and
    /// SelectedAlbum (the gallery chosen in the list, null when NeedsGallery is false and none
    /// was chosen).
    /// </summary>
    public partial class GalleryPicker : Window
    {
        private readonly GalleryPickerViewModel _root;
        private GalleryPickerViewModel _selected;
        private GalleryPickerViewModel _list;
        private string _selectAfterLoad;
        // PickerSelection is the path selected in the tree while the picker is open, so reloads keep
        // the selection; the chosen path is put back when the picker closes without a choice.
        private readonly string _chosenPath = AppSettings.GetInstance().PickerSelection;
        private string _restoringPath = AppSettings.GetInstance().PickerSelection;

        public bool NeedsGallery { get; set; } = true;
        public SmugNode SelectedNode { get; private set; }
        public SmugAlbum SelectedAlbum { get; private set; }

        public GalleryPicker()
        {
            InitializeComponent();

            SmugUser user;
            using (DatabaseContext db = new DatabaseContext())
            {
                user = db.GetUser(Authorization.GetAuthorization().Nickname);
            }
            _root = new GalleryPickerViewModel(FolderTree, null, user);
            FolderTree.ItemsSource = new[] { _root };
            // Loads the root's folders, expanding and selecting the path kept in PickerSelection.
            _root.IsExpanded = true;
            Snowplow.ScreenView(Snowplow.Screens.GALLERY_PICKER);
        }

        private SmugNode TreeNode => _selected?.Node;

        /// <summary>
        /// The folder was made under the folder selected in the tree; with its path in
        /// PickerSelection, the reload of that folder's children selects it.
        /// </summary>
        public void RefreshAndSelectNewFolder(SmugFolder folder)
        {
            if (_selected != null)
            {
                AppSettings.GetInstance().PickerSelection = GetPath(_selected) + "|" + folder.Uri;
                _root.HandleRefresh(_selected.Node.Uri);
            }
        }

        public void RefreshAndSelectNewGallery(SmugNode parent, SmugAlbum album)
        {
            _selectAfterLoad = album.Uri;
            LoadList(parent);
        }

        private static string GetPath(GalleryPickerViewModel model)
        {
            List<string> uris = new List<string>();
            for (; model != null; model = model.Parent)
            {
                uris.Insert(0, model.Node.Uri);
            }
            return string.Join("|", uris);
        }

        private void LoadList(SmugNode node)
        {
            // A reload keeps the gallery selected in the list.
            _selectAfterLoad ??= (GalleryList.SelectedItem as GalleryPickerViewModel)?.Node?.Uri;
            _list = new GalleryPickerViewModel(GalleryList, null, node);
            _list.ListPopulated += List_Populated;
            GalleryList.ItemsSource = _list.Children;
            EmptyText.Visibility = Visibility.Collapsed;
            _list.Load();
        }

        private void List_Populated(object sender, EventArgs e)
        {
            if (sender != _list)
            {
                return;
            }
            EmptyText.Visibility = _list.Children.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            if (_selectAfterLoad != null)
            {
                GalleryPickerViewModel model = _list.Children.FirstOrDefault(m => m.Node?.Uri == _selectAfterLoad);
                _selectAfterLoad = null;
                if (model != null)
                {
                    GalleryList.SelectedItem = model;
                    GalleryList.ScrollIntoView(model);
                }
            }
        }

        private void FolderTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            GalleryPickerViewModel model = e.NewValue as GalleryPickerViewModel;
            if (model?.Node == null)
            {
                return;
            }
            // While the tree opens the remembered path, the folders above it are selected on the way down.
            string path = GetPath(model);
            if (_restoringPath == null || !_restoringPath.StartsWith(path + "|"))
            {
                _restoringPath = null;
                AppSettings.GetInstance().PickerSelection = path;
            }
            if (_selected != null)
            {
                _selected.PropertyChanged -= Selected_PropertyChanged;
            }
            _selected = model;
            _selected.PropertyChanged += Selected_PropertyChanged;
            LoadList(model.Node);
            UpdateUploadButton();
        }

        /// <summary>
        /// RefreshController hands its change notices to the tree's view models. HandleRefresh on
        /// the selected folder raises Bitmap, which the tree does not show, so the list follows it
        /// here.
        /// </summary>
        private void Selected_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GalleryPickerViewModel model = (GalleryPickerViewModel)sender;
            if (e.PropertyName == nameof(GalleryPickerViewModel.Bitmap))
            {
                LoadList(model.Node);
            }
        }

        private void GalleryList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateUploadButton();
        }

        private void GalleryList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SmugNode node = (GalleryList.SelectedItem as GalleryPickerViewModel)?.Node;
            if (node is SmugFolder)
            {
                // Opens the folder: it is a child of the folder selected in the tree.
                _selected?.Select(node);
            }
            else if (node is SmugAlbum)
            {
                Upload_Click(sender, e);
            }
        }

        private void UpdateUploadButton()
        {
            UploadButton.IsEnabled = TreeNode != null && (!NeedsGallery || (GalleryList.SelectedItem as GalleryPickerViewModel)?.Node is SmugAlbum);
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            if (!UploadButton.IsEnabled)
            {
                return;
            }
            SelectedNode = TreeNode;
            SelectedAlbum = (GalleryList.SelectedItem as GalleryPickerViewModel)?.Node as SmugAlbum;
            // The chosen path is what the next opening starts from.
            AppSettings.GetInstance().PickerSelection = GetPath(_selected);
            AppSettings.GetInstance().Save();
            DialogResult = true;
        }

        private void NewFolder_Click(object sender, RoutedEventArgs e)
        {
            SmugNode parent = TreeNode;
            if (parent == null)
            {
                return;
            }
            Snowplow.NewFolderStart(parent is SmugFolder ? Snowplow.StartNewLocation.FOLDER : Snowplow.StartNewLocation.ROOT);
            NewFolder control = new NewFolder { Picker = this, ParentNode = parent };
            control.Overlay = ShowOverlay(control);
        }

        private void NewGallery_Click(object sender, RoutedEventArgs e)
        {
            SmugNode parent = TreeNode;
            if (parent == null)
            {
                return;
            }
            Snowplow.NewGalleryStart(parent is SmugFolder ? Snowplow.StartNewLocation.FOLDER : Snowplow.StartNewLocation.ROOT);
            WaitCursor cursor = new WaitCursor(this);
            SmugUser user = _root.Node as SmugUser;
            ThreadPool.QueueUserWorkItem(b =>
            {
                // GetDefaultAlbumTemplate logs its own failures and answers null.
                SmugAlbum defaults = UserApi.GetDefaultAlbumTemplate(Authorization.GetAuthorization().GetApiAuthentication(), user);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    cursor.Dispose();
                    // Defaults before ParentNode: the visibility choice reads them when the parent is set.
                    NewGallery control = new NewGallery { Picker = this, Defaults = defaults, ParentNode = parent };
                    control.Overlay = ShowOverlay(control);
                }));
            });
        }

        private IDisposable ShowOverlay(UserControl control)
        {
            OverlayGrid.Children.Add(new Border
            {
                Background = SystemColors.WindowBrush,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MinWidth = 360,
                Child = control
            });
            OverlayGrid.Visibility = Visibility.Visible;
            return new Overlay(() =>
            {
                OverlayGrid.Children.Clear();
                OverlayGrid.Visibility = Visibility.Collapsed;
            });
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            if (DialogResult != true)
            {
                AppSettings.GetInstance().PickerSelection = _chosenPath;
                Snowplow.UploadPickerClosed();
            }
        }

        private class Overlay : IDisposable
        {
            private readonly Action _remove;

            public Overlay(Action remove)
            {
                _remove = remove;
            }

            public void Dispose()
            {
                _remove();
            }
        }
    }
}
