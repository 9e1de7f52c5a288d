/*
 * A tree node view model for choosing a folder or album from a hierarchy of SmugNode items. Each
 * new node gets the shared DUMMY placeholder child so the tree shows an expander; expanding or
 * selecting the node calls Load, which builds child models on a thread-pool thread through
 * LoadChildren and then, on the view's dispatcher, fills Children and restores expansion and
 * selection from the '|'-separated PickerSelection setting. HandleRefresh searches loaded nodes
 * for a URI and puts the match back into the unloaded state so it fetches again. Bitmap lazily
 * reads or downloads a highlight thumbnail and raises PropertyChanged once it arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.EntityFrameworkCore;
using CalvoLio.Data;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Properties;
using CalvoLio.Utils;

namespace CalvoLio.Windows
{
	public class GalleryPickerViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Shared placeholder built with a null node, so the constructor leaves its View and Node
		/// null; the null-conditional in Select relies on this.
		/// </summary>
		public static readonly GalleryPickerViewModel DUMMY = new GalleryPickerViewModel(null, null, null);

		private readonly ObservableCollection<GalleryPickerViewModel> _children;

		private readonly GalleryPickerViewModel _parent;

		private bool _isExpanded;

		private bool _isSelected;

		public Control View;

		public SmugNode Node;

		public BitmapSource _thumbnail;

		/// <summary>
		/// Static, so it is shared by every node in every tree; it is only read and written inside
		/// dispatcher callbacks.
		/// </summary>
		private static bool ERROR_DISPLAYED = false;

		private SmugLog Logger = App.Logger;

		/// <summary>
		/// The last URI in PickerSelection, the one item that gets selected when the saved path is
		/// restored.
		/// </summary>
		private string _lastExpansion;

		public event EventHandler ListPopulated;

		/// <summary>
		/// A ListView host lists albums as well as folders and raises ListPopulated, while a tree
		/// host lists folders only and restores the saved selection.
		/// </summary>
		public bool ShowFoldersAndAlbums
		{
			get { return View is ListView; }
		}

		/// <summary>
		/// With a null node only the empty child list is set up. A folder gets the placeholder
		/// unless its folders are already loaded and it has none, e.g. LoadedFolders true with
		/// FolderCount 0 gives no expander; every other node type always gets it.
		/// </summary>
		public GalleryPickerViewModel(Control view, GalleryPickerViewModel parent, SmugNode node)
		{
			_parent = parent;
			_children = new ObservableCollection<GalleryPickerViewModel>();
			if (node != null)
			{
				LoadLastExpansion();
				bool hasChildren = true;
				if (node is SmugFolder)
				{
					SmugFolder folder = (SmugFolder) node;

					// Only show if we've actually deferred the loading.
					// Also, if folder count is 0, then there are no children anyway.
					hasChildren = !node.LoadedFolders || folder.FolderCount > 0;
				}
				if (hasChildren)
				{
					_children.Add(DUMMY);
				}
				View = view;
				Node = node;
			}
		}

		public void Load()
		{
			AppSettings settings = AppSettings.GetInstance();

			// Created on the UI thread and disposed in whichever dispatcher callback runs, success
			// or error.
			WaitCursor waitCursor = new WaitCursor((FrameworkElement) View.Parent);
			// Removes the placeholder right away so the expander does not show a stale entry while
			// loading.
			_children.Clear();
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					// Runs on the worker thread, including the database reload and the
					// construction of child models.
					var models = LoadChildren();
					View.Dispatcher.BeginInvoke(
						DispatcherPriority.Normal,
						new ThreadStart(delegate
						{
							Children.Clear();

							bool didFindSelection = false;
							foreach (GalleryPickerViewModel model in models)
							{
								Children.Add(model);

								// Only expand and select the previously selected album.
								// We don't want load them all to appear expanded and selected in the old model.
								if (!ShowFoldersAndAlbums && Array.IndexOf(settings.PickerSelection.Split('|'), model.Node.Uri) >= 0)
								{
									model.IsExpanded = true;
									if (_lastExpansion == model.Node.Uri)
									{
										model.IsSelected = true;
										didFindSelection = true;
									}
								}
							}
							// Reset the view's child list if in selecting albums/folders model
							if (ShowFoldersAndAlbums)
							{
								// Propogate an event upwards, since this knows the model has finished.
								ListPopulated?.Invoke(this, null);
							}
							else if (settings.PickerSelection != null && !didFindSelection)
							{
								// Else it's basic album chooser, so select the node we started with.
								IsSelected = true;
							}

							// Force an icon refresh.
							OnPropertyChanged(AppUtils.GetPropertyName(() => Icon));
							waitCursor.Dispose();
						}
					));
				}
				catch (Exception e)
				{
					ApiUtils.Action action;
					// The helper may also hand back an action, which is run only after the user
					// closes the message box.
					string message = ApiUtils.GetErrorMessageForException(e, out action);
					if (!NetworkUtils.HasInternetConnection())
					{
						message = Resources.error_nonetwork;
					}
					View.Dispatcher.BeginInvoke(
						DispatcherPriority.Normal,
						new ThreadStart(delegate
						{
							// Read and set on the UI thread, so one error box shows at a time.
							if (!ERROR_DISPLAYED)
							{
								// Errors that arrive while the flag is set are dropped, not
								// queued, so only one box is shown at a time.
								ERROR_DISPLAYED = true;
								CenteredMessageBox.Show(Window.GetWindow(View), message, Resources.app_name, MessageBoxButton.OK);
								ERROR_DISPLAYED = false;
								if (action != null)
								{
									action();
								}
							}
							waitCursor.Dispose();
						}
					));
				}
			});
		}

		public ObservableCollection<GalleryPickerViewModel> Children
		{
			get { return _children; }
		}

		public bool IsLoaded { get; set; }

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set {
				// Notifies only on a real change, but the parent walk and the load check below run
				// on every set.
				if (value != _isExpanded)
				{
					_isExpanded = value;
					OnPropertyChanged(AppUtils.GetPropertyName(() => IsExpanded));
				}

				// Expand all the way up to the root.
				if (_isExpanded && _parent != null)
				{
					// Setting the parent runs its setter in turn, so the expansion climbs to the
					// root.
					_parent.IsExpanded = true;
				}

				// Lazy-load the children after the item has been expanded the first time.
				if (!IsLoaded)
				{
					Load();
				}
			}
		}

		public bool IsSelected
		{
			get { return _isSelected; }
			set {
				if (value != _isSelected)
				{
					_isSelected = value;
					// Only a switch to selected triggers loading; deselecting never does.
					if (_isSelected && !IsLoaded)
					{
						Load();
					}

					OnPropertyChanged(AppUtils.GetPropertyName(() => IsSelected));
				}
			}
		}

		/// <summary>
		/// Looks only at direct children, not deeper; on a match it selects that child and makes
		/// sure this node is expanded so the selection is visible.
		/// </summary>
		public bool Select(SmugNode node)
		{
			foreach (GalleryPickerViewModel model in _children)
			{
				if (model.Node?.Uri == node.Uri)
				{
					model.IsSelected = true;
					if (!_isExpanded)
					{
						IsExpanded = true;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Child models share this node's View and take this node as parent, so upward expansion
		/// and refresh searches can walk the tree.
		/// </summary>
		protected List<GalleryPickerViewModel> LoadChildren()
		{
			var models = new List<GalleryPickerViewModel>();
			foreach (var child in DataController.GetChildren(Node))
			{
				if (ShowFoldersAndAlbums || child is SmugFolder)
				{
					models.Add(new GalleryPickerViewModel(View, this, child));
				}
			}

			// This is required so that the reloaded data is here when
			// the one-shot cache refresh happens below.
			ReloadNode();

			IsLoaded = true;
			return models;
		}

		/// <summary>
		/// Opens a new DatabaseContext for each call and swaps Node for the reloaded object; a node
		/// of any other type is kept unchanged.
		/// </summary>
		public void ReloadNode()
		{
			using (DatabaseContext db = new DatabaseContext()) {
				if (Node is SmugFolder)
				{
					Node = db.ReloadFolder((SmugFolder) Node);
				}
				else if (Node is SmugAlbum)
				{
					Node = db.ReloadAlbum((SmugAlbum) Node);
				}
				else if (Node is SmugUser)
				{
					Node = db.ReloadUser((SmugUser) Node);
				}
			}
		}
		
		/// <summary>
		/// Depth-first search that stops at the first node whose URI matches, returning true so
		/// callers stop searching too.
		/// </summary>
		public bool HandleRefresh(string uri)
		{
			if (Node.Uri == uri)
			{
				Logger.Log("Handling refresh for " + uri + " isLoaded: " + IsLoaded);
				// Clearing the cached thumbnail makes the next read of Bitmap load the highlight
				// image again.
				_thumbnail = null;
				OnPropertyChanged(AppUtils.GetPropertyName(() => Bitmap));
				OnPropertyChanged(AppUtils.GetPropertyName(() => Icon));
				if (IsLoaded)
				{
					LoadLastExpansion();
					IsLoaded = false;
					_children.Clear();
					_children.Add(DUMMY);
					if (IsExpanded)
					{
						// Resetting the backing field first makes the setter see a change, so it
						// notifies again and calls Load on the now unloaded node.
						_isExpanded = false;
						IsExpanded = true;
					}
					if (IsSelected)
					{
						_isSelected = false;
						IsSelected = true;
					}
				}
				return true;
			}
			// If the node is not refreshed and its children are loaded, check them for the refresh.
			// Otherwise, no point in checking since they dynamically load if the node is refreshed.
			if (IsLoaded)
			{
				foreach (GalleryPickerViewModel model in _children)
				{
					if (model.HandleRefresh(uri))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void LoadLastExpansion()
		{
			// Split always returns at least one element, so the length check always passes: "a|b"
			// gives "b", and an empty setting gives "".
			string[] selections = AppSettings.GetInstance().PickerSelection.Split('|');
			_lastExpansion = "";
			if (selections.Length > 0)
			{
				_lastExpansion = selections[selections.Length - 1];
			}
		}

		public string Name
		{
			get { return Node.Name; }
		}

		/// <summary>
		/// The resource key depends on node type, SecurityType and emptiness; folders test IsEmpty
		/// while albums test ImageCount == 0, and unknown node types return null.
		/// </summary>
		public BitmapImage Icon
		{
			get
			{
				if (Node is SmugFolder)
				{
					SmugFolder folder = (SmugFolder) Node;
					if (folder.SecurityType == "Password")
					{
						if (folder.IsEmpty)
						{
							return (BitmapImage) Application.Current.FindResource("icon_folder_passworded_empty");
						}
						return (BitmapImage) Application.Current.FindResource("icon_folder_passworded");
					}
					if (folder.SecurityType == "GrantAccess")
					{
						if (folder.IsEmpty)
						{
							return (BitmapImage) Application.Current.FindResource("icon_folder_shared_empty");
						}
						return (BitmapImage) Application.Current.FindResource("icon_folder_shared");
					}
					if (folder.IsEmpty)
					{
						return (BitmapImage) Application.Current.FindResource("icon_folder_empty");
					}
					return (BitmapImage) Application.Current.FindResource("icon_folder");
				}
				if (Node is SmugAlbum)
				{
					SmugAlbum album = (SmugAlbum) Node;
					if (album.SecurityType == "Password")
					{
						if (album.ImageCount == 0)
						{
							return (BitmapImage) Application.Current.FindResource("icon_gallery_passworded_empty");
						}
						return (BitmapImage) Application.Current.FindResource("icon_gallery_passworded");
					}
					if (album.SecurityType == "GrantAccess")
					{
						if (album.ImageCount == 0)
						{
							return (BitmapImage) Application.Current.FindResource("icon_gallery_shared_empty");
						}
						return (BitmapImage) Application.Current.FindResource("icon_gallery_shared");
					}
					if (album.ImageCount == 0)
					{
						return (BitmapImage) Application.Current.FindResource("icon_gallery_empty");
					}
					return (BitmapImage) Application.Current.FindResource("icon_gallery");
				}
				else if (Node is SmugUser)
				{
					return (BitmapImage) Application.Current.FindResource("icon_user");
				}
				return null;
			}
		}

		public BitmapSource Bitmap
		{
			get {
				if (_thumbnail != null)
				{
					return _thumbnail;
				}

				// With no highlight there is nothing to show, and null is returned every time.
				if (Node.Highlight != null)
				{
					string highlightThumbnail = StorageUtils.GetCachedImagePath(Node.Highlight);
					if (File.Exists(highlightThumbnail))
					{
						try
						{
							_thumbnail = ImageUtils.SquareCrop(new BitmapImage(new Uri(highlightThumbnail)));
						}
						catch (IOException) // softly sweep this one under the rug, will retry when we might want it.
						{
							// Leaving the cache null means a later read of Bitmap tries the file
							// again.
							_thumbnail = null;
						}
						catch (Exception e)
						{
							try
							{
								FileInfo fileInfo = new FileInfo(highlightThumbnail);
								// A zero-byte cache file is deleted so a later read sees it
								// missing and downloads it again; other failures are only logged.
								if (fileInfo.Length == 0)
								{
									Logger.Log("File has 0 byte size, so removing it: " + highlightThumbnail);
									File.Delete(highlightThumbnail);
								}
								else
								{
									Logger.LogError(e);
								}
							}
							catch (Exception e1)
							{
								Logger.LogError(e1);
							}
						}
					}
					else
					{
						// Returns null for now; ThumbnailCallback fills the cache and notifies
						// bindings once the download completes.
						ImageUtils.LoadImageUrlOnThread(Node.Highlight, View.Dispatcher, ThumbnailCallback);
					}
				}
				return _thumbnail;
			}
		}

		private void ThumbnailCallback(BitmapImage bitmap)
		{
			// After the cache is set, the PropertyChanged raised below makes bindings read Bitmap
			// again, and it now returns the cropped image at once.
			_thumbnail = ImageUtils.SquareCrop(bitmap);
			OnPropertyChanged(AppUtils.GetPropertyName(() => Bitmap));
		}

		public string Privacy
		{
			get {
				// Any privacy value other than these two shows no label.
				if (Node.Privacy == "Private")
				{
					return Resources.privacy_private;
				}
				if (Node.Privacy == "Unlisted")
				{
					return Resources.privacy_unlisted;
				}
				return "";
			}
		}

		public GalleryPickerViewModel Parent
		{
			get { return _parent; }
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// Copying to a local first means an unsubscribe between the null check and the call
			// cannot leave a null handler to invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
