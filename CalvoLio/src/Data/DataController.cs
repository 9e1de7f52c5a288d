/*
 * Loads a node's child folders and albums, serving them from the local database once the node's
 * loaded flags are set, and otherwise fetching them from the API and caching them. GetChildren
 * reloads the parent and runs the folder and album loads in parallel. When both lists came from
 * the cache, it also queues a background refresh through RefreshController, so the cached answer
 * is returned at once. API results are stamped with ParentUri and SequenceInParent so that
 * database reads return them in API order. Creating an album or folder goes through the API,
 * refreshes the parent synchronously, and returns the matching database record when one is found.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CalvoLio.Windows;
using CalvoLio.Library.Data;
using CalvoLio.Library.Api.Java;
using System.Threading.Tasks;

namespace CalvoLio.Data
{
    /// <summary>
    /// Controller for finding and getting CalvoLio data
    /// </summary>
    public class DataController
    {
        static readonly object _parentLock = new object();
        static readonly HashSet<string> _parentRequests = new HashSet<string>();
        /// <summary>
        /// Get data from the database or API
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static List<SmugNode> GetChildren(SmugNode parent)
        {
            // Interning makes equal Uri strings the same object, so concurrent calls for the same
            // node run one after another while calls for different nodes run in parallel.
            lock (string.Intern(parent.Uri))
            {
                App.Logger.Log("Enter GetChildren for: " + parent.Uri);
                {
                    // The parent is replaced by the stored copy so that its LoadedAlbums and
                    // LoadedFolders flags reflect what the database holds, not what the caller's
                    // instance says.
                    using (var db = new DatabaseContext())
                    {
                        // Reload the parent as a node as well as folder or user depending on the class type.
                        if (parent is SmugFolder)
                        {
                            parent = db.ReloadFolder((SmugFolder)parent);
                        }
                        else
                        {
                            parent = db.ReloadUser((SmugUser)parent);
                        }
                    }

                    // The flags are captured before the tasks run because GetFolders and GetAlbums
                    // set them to true after an API fetch; reading them afterwards would always
                    // see true.
                    var albumsWereLoaded = parent.LoadedAlbums;
                    var foldersWereLoaded = parent.LoadedFolders;

                    // Folders and albums load concurrently on the same parent object, and each
                    // task sets only its own loaded flag.
                    Task<List<SmugFolder>> foldersTask = Task.Factory.StartNew<List<SmugFolder>>(() =>
                    {
                        return GetFolders(parent);
                    });

                    Task<List<SmugAlbum>> albumsTask = Task.Factory.StartNew<List<SmugAlbum>>(() =>
                    {
                        return GetAlbums(parent);
                    });

                    // If either task threw, WaitAll rethrows the failure wrapped in an
                    // AggregateException before any result is read.
                    Task.WaitAll(foldersTask, albumsTask);

                    // A refresh is queued only when both lists were served from the cache, so a
                    // node that has just been fetched from the API is not fetched again straight
                    // away.
                    if (albumsWereLoaded && foldersWereLoaded)
                    {
                        // The refresh runs on the thread pool and updates the database afterwards,
                        // notifying open pickers if anything changed, while this call returns the
                        // cached lists.
                        RefreshController.RefreshOnThread(parent);
                    }

                    // Folders come first, then albums, each kept in SequenceInParent order.
                    List<SmugNode> list = new List<SmugNode>();
                    list.AddRange(foldersTask.Result);
                    list.AddRange(albumsTask.Result);

                    if (parent is SmugFolder)
                    {
                        SmugFolder folder = parent as SmugFolder;

                        // Stored counts are corrected when they drift; for example, AlbumCount 3
                        // with 4 albums returned is set to 4 and saved. User parents carry no
                        // counts here.
                        if (folder.AlbumCount != albumsTask.Result.Count || folder.FolderCount != foldersTask.Result.Count)
                        {
                            folder.AlbumCount = albumsTask.Result.Count;
                            folder.FolderCount = foldersTask.Result.Count;
                            using (var db = new DatabaseContext())
                            {
                                db.UpdateFolders(new List<SmugFolder>() { folder });
                            }
                        }
                    }

                    return list;
                }
            }
        }

        /// <summary>
        /// Get a list of folders for a database node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        static List<SmugFolder> GetFolders(SmugNode node)
        {
            // Once loaded, the database is the only source; the API is not contacted.
            if (node.LoadedFolders == true)
            {
                return GetFoldersFromDB(node);
            }
            else
            {
                // Any rows already stored under this node are deleted before the fresh API list is
                // added, so the old entries are not kept alongside the new ones.
                var cache = GetFoldersFromDB(node);

                if (cache != null && cache.Count > 0)
                {
                    using (var db = new DatabaseContext()) { db.RemoveFolders(cache); }
                }

                var list = GetFoldersFromApi(node);

                // The flag is set before the node is saved so that the saved record marks the
                // folders as loaded and later calls read from the database.
                node.LoadedFolders = true;

                using (var db = new DatabaseContext())
                {
                    db.AddFolders(list);
                    // This one is unfortunate, we permit users to be treated as folders but the database needs to update with the real type so we can read it later.
                    if (node is SmugUser) { db.UpdateUser((SmugUser)node); }
                    else { db.UpdateFolders(new List<SmugFolder>() { node as SmugFolder }); }
                }

                return list;
            }
        }

        public static List<SmugFolder> GetFoldersFromDB(SmugNode node)
        {
            using (var db = new DatabaseContext())
            {
                // Sorting by SequenceInParent restores the order in which GetFoldersFromApi
                // received the folders.
                var list = db.GetFolders(node);
                list.Sort((i1, i2) => (i1.SequenceInParent.CompareTo(i2.SequenceInParent)));
                return list;
            }
        }

        public static List<SmugFolder> GetFoldersFromApi(SmugNode node)
        {
            SmugFolder[] arr;
            // A user node asks for its top-level folders without a Uri; any other node passes its
            // own Uri as the parent to list.
            if (node is SmugUser)
            {
                arr = FolderApi.GetFolders(Authorization
                                    .GetAuthorization()
                                    .GetApiAuthentication()
                                    );
            }
            else
            {
                arr = FolderApi.GetFolders(Authorization
                                    .GetAuthorization()
                                    .GetApiAuthentication(),
                                    node.Uri
                                    );
            }

            List<SmugFolder> list = new List<SmugFolder>();
            foreach (var folder in arr)
            {
                // Each child is linked to this node and numbered by its position in the API
                // response: 0, 1, 2 and so on.
                folder.ParentUri = node.Uri;
                folder.SequenceInParent = list.Count;
                list.Add(folder);
            }

            return list;
        }

        /// <summary>
        /// Get a list of albums for a database node.
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        static List<SmugAlbum> GetAlbums(SmugNode node)
        {
            // The same cache-or-fetch flow as GetFolders, applied to albums and the LoadedAlbums
            // flag.
            if (node.LoadedAlbums == true)
            {
                return GetAlbumsFromDB(node);
            }
            else
            {
                // Stale album rows under this node are removed before the API result is stored.
                var cache = GetAlbumsFromDB(node);

                if (cache != null && cache.Count > 0)
                {
                    using (var db = new DatabaseContext()) { db.RemoveAlbums(cache); }
                }

                var list = GetAlbumsFromApi(node);

                // Set before saving so that the stored node records that its albums are loaded.
                node.LoadedAlbums = true;

                using (var db = new DatabaseContext())
                {
                    db.AddAlbums(list);
                    // This one is unfortunate, we permit users to be treated as folders but the database needs to update with the real type so we can read it later.
                    if (node is SmugUser) { db.UpdateUser((SmugUser)node); }
                    else { db.UpdateFolders(new List<SmugFolder>() { node as SmugFolder }); }
                }

                return list;
            }
        }

        public static List<SmugAlbum> GetAlbumsFromDB(SmugNode node)
        {
            using (var db = new DatabaseContext())
            {
                // Sorting by SequenceInParent reproduces the API order that GetAlbumsFromApi
                // assigned.
                var list = db.GetAlbums(node);
                list.Sort((i1, i2) => (i1.SequenceInParent.CompareTo(i2.SequenceInParent)));
                return list;
            }
        }

        public static List<SmugAlbum> GetAlbumsFromApi(SmugNode node)
        {
            SmugAlbum[] arr;
            // A user node lists its top-level albums; a folder node passes its Uri.
            if (node is SmugUser)
            {
                arr = AlbumApi.GetAlbums(Authorization
                                    .GetAuthorization()
                                    .GetApiAuthentication()
                                    );
            }
            else
            {
                arr = AlbumApi.GetAlbums(Authorization
                                    .GetAuthorization()
                                    .GetApiAuthentication(),
                                    node.Uri
                                    );
            }

            List<SmugAlbum> list = new List<SmugAlbum>();
            foreach (var album in arr)
            {
                // Links the album to its parent and records its zero-based position in the API
                // response.
                album.ParentUri = node.Uri;
                album.SequenceInParent = list.Count;
                list.Add(album);
            }

            return list;
        }

        public static SmugAlbum CreateAlbum(SmugNode parent, string name, string description, string keywords, string visibility, string access, string password, string passwordHint, string grants)
        {
            // A user parent creates the album at the root path "/"; a folder parent uses its own
            // UrlPath.
            string urlpath = "/";
            if (parent is SmugFolder)
            {
                urlpath = (parent as SmugFolder).UrlPath;
            }

            SmugAlbum album = AlbumApi.CreateAlbum(Authorization
                    .GetAuthorization()
                    .GetApiAuthentication(),
                    urlpath,
                    name,
                    description,
                    keywords,
                    visibility,
                    access,
                    password,
                    passwordHint,
                    grants
                    );

            // Hack - album is no longer correctly deserialized so look it up from the DB
            if (album != null)
            {
                // Refresh merges the API state into the database and notifies pickers before the
                // lookup; it logs and swallows its own errors, so the lookup still runs.
                RefreshController.Refresh(parent, true);
                using (var db = new DatabaseContext())
                {
                    // Returns the stored album whose Uri matches the created one, which replaces
                    // the API-returned instance.
                    var albums = db.GetAlbums(parent);
                    foreach (var a in albums)
                    {
                        if (a.Uri == album.Uri)
                        {
                            return a;
                        }
                    }
                }
            }

            // Reached when creation returned null or no stored album matched; the API result is
            // returned as is.
            return album;
        }

        public static SmugFolder CreateFolder(SmugNode parent, string name, string description, string keywords, string visibility, string access, string password, string passwordHint, string grants, string sortMethod = null, string sortDirection = null)
        {
            // The root path "/" is used for a user parent; otherwise the folder's UrlPath places
            // the new folder beneath it.
            string urlpath = "/";
            if (parent is SmugFolder)
            {
                urlpath = (parent as SmugFolder).UrlPath;
            }

            // sortMethod and sortDirection default to null when the caller omits them and are
            // passed through unchanged.
            SmugFolder folder = FolderApi.CreateFolder(Authorization
                .GetAuthorization()
                .GetApiAuthentication(),
                urlpath,
                name,
                description,
                keywords,
                visibility,
                access,
                password,
                passwordHint,
                grants,
                sortMethod,
                sortDirection
                );

            // Hack - folder is no longer correctly deserialized so look it up from the DB
            if (folder != null)
            {
                // The parent is refreshed synchronously so the new folder is in the database
                // before the search below.
                RefreshController.Refresh(parent, true);
                using (var db = new DatabaseContext())
                {
                    // Looks for the new folder among the stored children by Uri and returns that
                    // instance when found.
                    var folders = db.GetFolders(parent);
                    foreach (var f in folders)
                    {
                        if (f.Uri == folder.Uri)
                        {
                            return f;
                        }
                    }
                }
            }

            // When creation returned null or no stored folder matched, the API's object is
            // returned.
            return folder;
        }

        /// <summary>
        /// Get the authenticated user from the API
        /// </summary>
        /// <returns></returns>
        public static SmugUser GetUserFromApi()
        {
            // Uses the same authorization chain as every other API call in this class.
            return UserApi.GetAuthenticatedUser(Authorization
                    .GetAuthorization()
                    .GetApiAuthentication()
                    );
        }
    }
}
