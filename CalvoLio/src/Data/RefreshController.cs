using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Windows;

namespace CalvoLio.Data
{
    /// <summary>
    /// Re-reads a node's folders and galleries from the API into the database.
    /// </summary>
    public static class RefreshController
    {
        /// <summary>
        /// Adds new children, updates changed ones, removes gone ones and marks the node loaded;
        /// with notifyPickers, open pickers reload the node when anything changed.
        /// </summary>
        public static void Refresh(SmugNode node, bool notifyPickers)
        {
            try
            {
                List<SmugFolder> folders = DataController.GetFoldersFromApi(node);
                List<SmugAlbum> albums = DataController.GetAlbumsFromApi(node);
                bool changed = Merge(DataController.GetFoldersFromDB(node).ToList<SmugNode>(), folders.ToList<SmugNode>());
                changed |= Merge(DataController.GetAlbumsFromDB(node).ToList<SmugNode>(), albums.ToList<SmugNode>());

                node.LoadedFolders = true;
                node.LoadedAlbums = true;
                using (var db = new DatabaseContext())
                {
                    if (node is SmugFolder folder)
                    {
                        folder.FolderCount = folders.Count;
                        folder.AlbumCount = albums.Count;
                        db.UpdateFolders(new List<SmugFolder>() { folder });
                    }
                    else
                    {
                        db.UpdateUser((SmugUser)node);
                    }
                }

                if (changed && notifyPickers)
                {
                    NotifyPickers(node.Uri);
                }
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError("Refresh failed for " + node?.Uri, e);
            }
        }

        public static void RefreshOnThread(SmugNode node)
        {
            ThreadPool.QueueUserWorkItem(state => Refresh(node, true));
        }

        /// <summary>
        /// Brings the stored children (all of one type) in line with the fresh ones; true when
        /// anything changed.
        /// </summary>
        private static bool Merge(List<SmugNode> stored, List<SmugNode> fresh)
        {
            Dictionary<string, SmugNode> gone = stored.ToDictionary(n => n.Uri);
            List<SmugNode> added = new List<SmugNode>();
            List<SmugNode> updated = new List<SmugNode>();
            foreach (SmugNode node in fresh)
            {
                if (!gone.Remove(node.Uri, out SmugNode old))
                {
                    added.Add(node);
                }
                else if (old.UpdateFrom(node))
                {
                    updated.Add(old);
                }
            }
            using (var db = new DatabaseContext())
            {
                db.Add(added, false);
                db.Update(updated, false);
                db.Remove(gone.Values.ToList(), false);
            }
            return added.Count + updated.Count + gone.Count > 0;
        }

        /// <summary>
        /// Hands the refreshed node to the view models of every open picker: the tree's, and the
        /// listed children of the folder selected in it.
        /// </summary>
        private static void NotifyPickers(string uri)
        {
            Application app = Application.Current;
            app?.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (GalleryPicker picker in app.Windows.OfType<GalleryPicker>())
                {
                    foreach (GalleryPickerViewModel model in picker.FolderTree.Items.OfType<GalleryPickerViewModel>().Concat(picker.GalleryList.Items.OfType<GalleryPickerViewModel>()))
                    {
                        model.HandleRefresh(uri);
                    }
                }
            }));
        }
    }
}
