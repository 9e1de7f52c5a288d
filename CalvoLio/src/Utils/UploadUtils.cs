/*
 * Scans watched local directories and turns their files into queued uploads, placed into a remote
 * tree of folders and albums, and decides when those scans run. File system watchers on each
 * auto-upload location restart a one-shot timer on every relevant event, so a burst of changes
 * leads to a single ProcessWatchedDirectories run after the delay. That run finds or creates the
 * target folder, then walks each watched path through AddDirectory, which recurses through
 * AddFolder and AddGallery and uses LookupNode to reuse existing nodes or spill into numbered
 * siblings when a container is full. All state is static and shared by timer callbacks and watcher
 * threads: sCancelProcessing aborts a scan at many checkpoints, and the locks keep the watcher
 * list and a running scan from overlapping.
 */
using Microsoft.EntityFrameworkCore;
using CalvoLio.Data;
using CalvoLio.Library;
using CalvoLio.Library.Api.Java;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Properties;
using CalvoLio.Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

using System.IO;
using System.Threading;
using CalvoLio.Windows;

namespace CalvoLio.Utils
{
    class UploadUtils
    {
        /// <summary>
        /// Privacy given to a newly created album when no default album template can be read for
        /// the current user.
        /// </summary>
        public const string DEFAULT_PRIVACY = "Public";
        /// <summary>
        /// Guards sFileSystemWatchers. A scan holds it while it iterates the watchers, so
        /// StopAutoUploadMonitoring waits for that part of the scan to finish before disposing
        /// them.
        /// </summary>
        private static readonly object _fileSystemWatcherLock = new object();
        /// <summary>
        /// Debounce delay used after a file event. Each qualifying event disposes and recreates the
        /// start timer, so a scan runs 15 seconds after the last event of a burst.
        /// </summary>
        private const long PROCESSING_DELAY = 15000L; // 15 seconds
        /// <summary>
        /// Fallback interval armed after a scan that had no pending reprocess, so directories are
        /// rescanned even when no watcher events arrive.
        /// </summary>
        private const long PROCESSING_DELAY_LONG = 12L * 60L * 60L * 1000L; // 12 hours
        /// <summary>
        /// One watcher per existing auto-upload location, filled by StartAutoUploadMonitoring and
        /// emptied by StopAutoUploadMonitoring.
        /// </summary>
        public static List<FileSystemWatcher> sFileSystemWatchers = new List<FileSystemWatcher>();
        /// <summary>
        /// One-shot timer that triggers ProcessWatchedDirectories; replaced every time a timer is
        /// started, so at most one is pending.
        /// </summary>
        private static Timer sAutoUploadStartTimer = null;
        /// <summary>
        /// One-shot timer used only when upload hours are limited; it fires one second after the
        /// end time to recheck the schedule.
        /// </summary>
        private static Timer sAutoUploadEndTimer = null;
        private static readonly object _autoUploadTimerLock = new object();
        /// <summary>
        /// Serialises whole scans; sIsProcessing is read before taking it so a second trigger can
        /// return at once instead of blocking.
        /// </summary>
        private static readonly object _processingLock = new object();
        /// <summary>
        /// Set inside the processing lock and cleared in its finally block; read without the lock
        /// as a quick "scan running" check.
        /// </summary>
        private static bool sIsProcessing = false;
        /// <summary>
        /// Checked at many points during a scan and its recursive helpers; when true, the work
        /// returns early. Set by Stop, cleared by Start and at the end of every scan.
        /// </summary>
        private static bool sCancelProcessing = false;
        /// <summary>
        /// Records that a watcher-driven trigger arrived during a scan, so the scan arms the short
        /// timer instead of the 12-hour one when it ends.
        /// </summary>
        private static bool sImmediateReprocess = false;

        /// <summary>
        /// Builds a FileInfo from the path, so a relative path is resolved against the process's
        /// current directory.
        /// </summary>
        public static bool IsValidFileType(string file)
        {
            return IsValidFileType(new FileInfo(file));
        }

        /// <summary>
        /// Names starting with a dot are rejected, directories are accepted, and other files pass
        /// only when their lower-cased extension appears in the photo, RAW, sidecar or video lists
        /// for the current upload limits.
        /// </summary>
        public static bool IsValidFileType(FileInfo fileInfo)
        {
            if (fileInfo.Name.StartsWith("."))
                return false;
            if (IsDirectory(fileInfo))
                return true;

            // Lower-casing lets ".JPG" match an entry written as "*.jpg;".
            string extension = fileInfo.Extension.ToLowerInvariant();
            SmugUploadLimits uploadLimits = AppSettings.GetInstance().UploadLimits;
            string supportedImage = Constants.GetSupportedPhotos(uploadLimits) + Constants.GetSupportedRAWs(uploadLimits) + Constants.GetSupportedSidecars(uploadLimits);
            string supportedVideo = Constants.GetSupportedVideos(uploadLimits);
            
            // Lists hold "*.ext;" entries, so only a whole extension matches.
            if (!supportedImage.Contains("*" + extension + ";") && !supportedVideo.Contains("*" + extension + ";"))
                return false;

            return true;
        }

        /// <summary>
        /// Classifies a path as temporary by name alone, without touching the file system: a
        /// leading "~" on the file name or a ".tmp"/".temp" ending. Null or empty returns false.
        /// </summary>
        public static bool IsTempFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            // Get the file name without the directory path
            string fileName = Path.GetFileName(path).ToLowerInvariant();

            // Extract the file extension
            string extension = Path.GetExtension(path).ToLowerInvariant();

            // Common temp file patterns
            if (fileName.StartsWith("~") || extension == ".tmp" || extension == ".temp" ||
                fileName.EndsWith(".tmp") || fileName.EndsWith(".temp"))
            {
                SmugLog.GetLogger().Log("Found temp file based on path: " + path);
                return true;
            }

            return false;
        }

        /// <summary>
        /// A path counts as a directory only when its attributes are not the excluded value and
        /// include the Directory flag.
        /// </summary>
        public static bool IsDirectory(FileInfo fileInfo)
        {
            return fileInfo.Attributes != (FileAttributes)0xffffff && (fileInfo.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        /// <summary>
        /// Directories are never RAW. Files match when their extension occurs in the RAW or sidecar
        /// list for the current limits.
        /// </summary>
        public static bool IsRaw(FileInfo fileInfo)
        {
            if (IsDirectory(fileInfo))
                return false;

            string extension = fileInfo.Extension.ToLowerInvariant();
            SmugUploadLimits uploadLimits = AppSettings.GetInstance().UploadLimits;
            return Constants.GetSupportedRAWs(uploadLimits).Contains(extension)
                  || Constants.GetSupportedSidecars(uploadLimits).Contains(extension);
        }

        /// <summary>
        /// Reports a file the account cannot upload because RAW uploads are off: the supported-RAW
        /// list is empty and the extension is in the additional-types list. AddDirectory counts
        /// these files instead of queuing them.
        /// </summary>
        public static bool IsSkippedRaw(FileInfo fileInfo)
        {
            SmugUploadLimits uploadLimits = AppSettings.GetInstance().UploadLimits;
            // When any RAW type is supported nothing is skipped as RAW, so the count stays at
            // zero.
            if (Constants.GetSupportedRAWs(uploadLimits).Length > 0) // 'Supported RAWs' is non-empty, so RAW uploads are allowed
                return false;
            if (IsDirectory(fileInfo))
                return false;

            string extension = fileInfo.Extension.ToLowerInvariant();
            if (Constants.GetAdditionalTypes(uploadLimits).Contains("*" + extension + ";"))
                return true;
            return false;
        }
        
        /// <summary>
        /// Counts how many levels lie above targetFolder by following ParentUri through the local
        /// database until a lookup finds no folder. For example, a folder whose parent is not
        /// itself a folder yields 1, and one nested under that yields 2.
        /// </summary>
        public static int CalculateFolderDepth(SmugNode targetFolder)
        {
            int folderDepth = 0;
            using (DatabaseContext db = new DatabaseContext())
            {
                SmugNode node = targetFolder;
                // The loop always runs at least once, so the result is never below 1.
                do
                {
                    node = db.GetFolder(node.ParentUri);
                    ++folderDepth;
                } while (node != null);
            }
            return folderDepth;
        }

        /// <summary>
        /// Mirrors one local directory into the remote tree and appends the resulting SmugUpload
        /// records to uploads. A directory with only files becomes a gallery, one with only
        /// subdirectories becomes a folder, and one with both becomes a folder holding its
        /// subdirectories plus a gallery for its loose files. totalSkippedRaws sums RAW files
        /// skipped here and in every nested call. A FolderDepthLimitException is logged and
        /// rethrown; any other exception is logged and swallowed.
        /// </summary>
        public static void AddDirectory(SmugNode targetFolder, string filename, List<SmugUpload> uploads, out int totalSkippedRaws, bool autoUpload = false, bool refresh = true)
        {
            totalSkippedRaws = 0;
            if (!Directory.Exists(filename))
                return;

            DirectoryInfo directoryInfo = new DirectoryInfo(filename);
            // Dot-prefixed directories are skipped along with everything below them.
            if (directoryInfo.Name.StartsWith("."))
            {
                return;
            }

            // Recursive calls pass refresh as false, because AddFolder has already refreshed the
            // folder they work in.
            if (refresh)
            {
                // Refresh folder
                RefreshController.Refresh(targetFolder, true);
            }

            if (sCancelProcessing)
                return;

            // RAW files are auto-uploaded only when the account supports RAW types and this
            // directory is not under a location listed in AutoUploadRAWDisabledLocations.
            bool allowsAutoUploadRaw = false;
            if (Constants.GetSupportedRAWs(AppSettings.GetInstance().UploadLimits).Length > 0) // 'Supported RAWs' is non-empty, so RAW uploads are allowed
            {
                allowsAutoUploadRaw = true;

                List<String> rawDisabledLocations = AppSettings.GetInstance().AutoUploadRAWDisabledLocations;
                if (rawDisabledLocations != null)
                {
                    // One of these locations and all of its subdirectories have RAW auto-upload
                    // turned off; a sibling that only shares the name's start does not.
                    foreach(String disabledLocation in rawDisabledLocations)
                    {
                        if(filename.Equals(disabledLocation) || filename.StartsWith(disabledLocation.TrimEnd('\\') + "\\"))
                        {
                            allowsAutoUploadRaw = false;
                            break;
                        }
                    }
                }
            }

            // Subdirectories are listed before filtering, so a directory with no usable files but
            // with subdirectories still becomes a folder.
            DirectoryInfo[] subDirectories = directoryInfo.GetDirectories();
            List<FileInfo> files = new List<FileInfo>();
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                if (sCancelProcessing)
                    return;
                // Files that fail the type check are never queued; the RAW check only decides
                // whether they are counted as skipped.
                if (!IsValidFileType(fileInfo))
                {
                    if (IsSkippedRaw(fileInfo))
                    {
                        ++totalSkippedRaws;
                    }
                    continue;
                }
                // Only auto-upload runs skip files already handled; a manual add queues every
                // valid file.
                if (autoUpload)
                {
                    if (!allowsAutoUploadRaw && IsRaw(fileInfo))
                        continue;

                    using (DatabaseContext db = new DatabaseContext())
                    {
                        // check if the file was already planned to be uploaded/replaced
                        List<SmugCompleted> completedList = db.GetCompletedAutoUpload(fileInfo.FullName);
                        // Times are compared in milliseconds since the .NET epoch, matching how
                        // DateModified is stored on new uploads. A file is skipped when its last
                        // write is not newer than the last completed record for that path.
                        if (completedList.Count > 0)
                        {
                            // file/version was already uploaded
                            if (fileInfo.LastWriteTime.ToUniversalTime().Ticks / TimeSpan.TicksPerMillisecond <= completedList[completedList.Count - 1].DateModified)
                                continue;
                        }
                        // A queued entry that has not failed blocks the file; a failed entry
                        // blocks it only when the file has not been written since that entry was
                        // made, so an edited file is queued again.
                        List<SmugUpload> uploadList = db.GetInQueueAutoUpload(fileInfo.FullName);
                        if (uploadList != null && uploadList.Count > 0)
                        {
                            // file is already enqueued to be uploaded
                            if (uploadList[uploadList.Count - 1].Status != SmugUpload.STATUS.FAILED)
                                continue;
                            // different version, overwrite the queued image
                            if (fileInfo.LastWriteTime.ToUniversalTime().Ticks / TimeSpan.TicksPerMillisecond <= uploadList[uploadList.Count - 1].DateModified)
                                continue;
                        }
                    }
                }
                files.Add(fileInfo);
            }

            // An empty directory creates nothing on the server.
            if (files.Count == 0 && subDirectories.Length == 0)
            {
                return;
            }

            if (sCancelProcessing)
                return;

            try
            {
                // In the leaf case the gallery takes the directory's name and lives directly in
                // targetFolder.
                if (files.Count > 0 && subDirectories.Length == 0)
                {
                    AddGallery(targetFolder, directoryInfo.Name, directoryInfo.Name, files, uploads, autoUpload);
                }
                else if (files.Count == 0 && subDirectories.Length > 0)
                {
                    int skippedRaws;
                    // The depth passed is that of targetFolder; AddFolder adds one for the folder
                    // it may create.
                    AddFolder(targetFolder, directoryInfo, subDirectories, uploads, out skippedRaws, autoUpload, CalculateFolderDepth(targetFolder));
                    totalSkippedRaws += skippedRaws;
                }
                else if (files.Count > 0 && subDirectories.Length > 0)
                {
                    int skippedRaws;
                    SmugFolder subFolder = AddFolder(targetFolder, directoryInfo, subDirectories, uploads, out skippedRaws, autoUpload, CalculateFolderDepth(targetFolder));
                    totalSkippedRaws += skippedRaws;
                    // Loose files beside subdirectories go into a gallery inside the new folder,
                    // named by formatting the directory name into the upload_folder_gallery_name
                    // resource.
                    string galleryName = string.Format(Resources.upload_folder_gallery_name, directoryInfo.Name);
                    AddGallery(subFolder, galleryName, galleryName, files, uploads, autoUpload);
                }
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError(e);
                // Only the depth error leaves this method, so ProcessWatchedDirectories can record
                // which watched location hit it; other errors stop this directory without stopping
                // the scan.
                if (e is FolderDepthLimitException)
                    throw e;
            }
        }

        /// <summary>
        /// Queues photos into the album named galleryName under parent, creating it if needed. An
        /// album holds at most 5000 images; photos beyond that go into albums named
        /// baseGalleryName-1, -2 and so on through a recursive call. baseGalleryName stays fixed
        /// across the recursion so each increment is computed from the same base.
        /// </summary>
        private static void AddGallery(SmugNode parent, string baseGalleryName, string galleryName, List<FileInfo> photos, List<SmugUpload> uploads, bool autoUpload = false)
        {
            // LookupAlbum may replace parent with a numbered sibling folder where the album was
            // found or should be created.
            SmugAlbum smugAlbum = LookupAlbum(parent, galleryName, out parent);
            if (sCancelProcessing)
                return;
            // New albums skip the replace-image lookup below, since nothing in them can be
            // replaced.
            bool isNewAlbum = smugAlbum == null;
            if (isNewAlbum)
            {
                SmugUser user = null;
                using (DatabaseContext db = new DatabaseContext())
                {
                    user = db.GetUser(Authorization.GetAuthorization().Nickname);
                }

                // The default album template is fetched only when the current user exists in the
                // local database; otherwise DEFAULT_PRIVACY is used.
                SmugAlbum albumSettings = null;
                if (user != null)
                    albumSettings = UserApi.GetDefaultAlbumTemplate(Authorization.GetAuthorization().GetApiAuthentication(), user);

                string defPrivacy = albumSettings != null ? albumSettings.Privacy : DEFAULT_PRIVACY;

                // The album is created under the parent returned by LookupAlbum, which may differ
                // from the one passed in.
                smugAlbum = DataController.CreateAlbum(parent, galleryName, "", "", defPrivacy, "None", null, null, null);
                string location = Snowplow.CreateNewLocation.HOME;
                if(parent is SmugFolder)
                {
                    location = Snowplow.CreateNewLocation.FOLDER;
                }
                // GetIncrement reports the numeric suffix of the gallery name, for example 2 for
                // "Trips-2" and 0 for "Trips".
                Snowplow.NewGalleryCreated(smugAlbum, Snowplow.CreateNewSource.AUTO_UPLOAD, location, GetIncrement(galleryName));
            }
            if (sCancelProcessing)
                return;

            bool hasOverflow = false;
            // count is one more than the number of photos queued so far, so ImageCount + count is
            // the size the album would reach with this photo.
            int count = 1;
            foreach (FileInfo photo in photos)
            {
                if (sCancelProcessing)
                    return;

                // For example, with ImageCount 4998: the first photo gives 4999 and the second
                // 5000, both allowed; the third gives 5001, so overflow starts with photos[2], and
                // two photos were queued here.
                if (smugAlbum.ImageCount + count > 5000)
                {
                    hasOverflow = true; // keep at that number for now so no need to sort
                    break;
                }
                // DateQueued is stored in ticks, while DateModified is the last write time in
                // milliseconds, the unit the duplicate checks in AddDirectory compare against.
                SmugUpload upload = new SmugUpload()
                {
                    Path = photo.FullName,
                    AlbumUri = smugAlbum.Uri,
                    AutoUpload = autoUpload,
                    DateQueued = DateTime.Now.ToUniversalTime().Ticks,
                    Size = photo.Length,
                    DateModified = photo.LastWriteTime.ToUniversalTime().Ticks / TimeSpan.TicksPerMillisecond
                };
                // When an auto-uploaded file goes into an existing album and an older version of
                // the same path is on record, the upload is marked to replace that image instead
                // of adding a copy.
                if(autoUpload && !isNewAlbum)
                {
                    string lastImageUri = null;
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        var uploadlist = db.GetUpload(upload.Path);
                        var completed = db.GetCompletedAutoUpload(upload.Path);
                        // Only the first record of each list is checked. A queued record wins over
                        // a completed one; the completed record is consulted only when the queued
                        // one gave no image.
                        if(uploadlist.Count > 0 && uploadlist[0].DateModified < upload.DateModified)
                        {
                            lastImageUri = uploadlist[0].ImageUri;
                        }
                        if(lastImageUri == null && completed.Count > 0 && completed[0].DateModified < upload.DateModified)
                        {
                            lastImageUri = completed[0].ImageUri;
                        }
                    }
                    if(lastImageUri != null)
                    {
                        upload.ReplaceImageUri = lastImageUri;
                    }
                }
                uploads.Add(upload);
                ++count;
            }

            // Remaining photos start at index count - 1, the first photo that did not fit.
            if (hasOverflow)
            {
                List<FileInfo> newPhotos = new List<FileInfo>();
                for (int i = count - 1; i < photos.Count; ++i)
                {
                    newPhotos.Add(photos[i]);
                }

                // The next name is derived from the current one, so "Trips" gives "Trips-1" and
                // "Trips-1" gives "Trips-2".
                string incName = IncrementName(baseGalleryName, galleryName);
                smugAlbum = LookupAlbum(parent, incName, out parent);
                if (sCancelProcessing)
                    return;
                // Numbered albums that are already full are passed over until a missing or
                // non-full one is found. The loop has no cancel check; the check after it stops
                // the recursion.
                while (smugAlbum != null && smugAlbum.ImageCount >= 5000)
                {
                    incName = IncrementName(baseGalleryName, incName);
                    smugAlbum = LookupAlbum(parent, incName, out parent);
                }

                if (sCancelProcessing)
                    return;
                Snowplow.GalleryOverflow(GetIncrement(incName));
                // The recursive call gets the parent returned by the last lookup and creates the
                // numbered album when none was found.
                AddGallery(parent, baseGalleryName, incName, newPhotos, uploads, autoUpload);
            }
        }

        /// <summary>
        /// Finds or creates the remote folder for directoryInfo under parent, then runs
        /// AddDirectory on each subdirectory inside it. Returns the folder, or null when cancelled.
        /// Creating a folder deeper than 7 levels throws FolderDepthLimitException; existing
        /// folders are reused at any depth.
        /// </summary>
        private static SmugFolder AddFolder(SmugNode parent, DirectoryInfo directoryInfo,
            DirectoryInfo[] subdirectories, List<SmugUpload> uploads, out int totalSkippedRaws, bool autoUpload = false, int parentDepth = 0)
        {
            // LookupFolder may redirect parent to a numbered sibling or a newly created overflow
            // folder.
            SmugFolder folder = LookupFolder(parent, directoryInfo.Name, out parent);
            totalSkippedRaws = 0;
            if (sCancelProcessing)
                return null;

            bool foundExisting = true;
            if (folder == null)
            {
                // For example, with parentDepth 7 the new folder would sit at depth 8, which
                // exceeds 7 and throws before anything is created.
                if(parentDepth + 1 > 7)
                {
                    SmugLog.GetLogger().Log("Folder " + directoryInfo.FullName + " depth is " + (parentDepth + 1) + " > " + 7);
                    throw new FolderDepthLimitException(directoryInfo);
                }
                // New folders take the privacy of the parent they are created in.
                folder = DataController.CreateFolder(parent, directoryInfo.Name, "", "", parent.Privacy, "None", null, null, null, Constants.FOLDER_SORT_METHOD.Name, Constants.FOLDER_SORT_DIRECTION.Ascending);
                string location = Snowplow.CreateNewLocation.HOME;
                if(parent is SmugFolder)
                {
                    location = Snowplow.CreateNewLocation.FOLDER;
                }
                Snowplow.NewFolderCreated(folder, Snowplow.CreateNewSource.AUTO_UPLOAD, location, 0);
                foundExisting = false;
            }

            if (foundExisting)
            {
                // Query the latest object in server to do overflow calculations.
                RefreshController.Refresh(folder, true);
            }

            // Each subdirectory is processed without a fresh refresh, and its skipped-RAW count is
            // added to this folder's total.
            foreach (DirectoryInfo dirInfo in subdirectories)
            {
                int skippedRaws = 0;
                AddDirectory(folder, dirInfo.FullName, uploads, out skippedRaws, autoUpload, false);
                totalSkippedRaws += skippedRaws;
            }
            return folder;
        }

        /// <summary>
        /// Casts the node found by LookupNode; the result is null when no album exists, and
        /// outParent then says where to create one.
        /// </summary>
        public static SmugAlbum LookupAlbum(SmugNode inParent, string name, out SmugNode outParent)
        {
            return (SmugAlbum)LookupNode(inParent, name, out outParent, false);
        }

        /// <summary>
        /// Folder counterpart of LookupAlbum, with the same null result and outParent behaviour.
        /// </summary>
        public static SmugFolder LookupFolder(SmugNode inParent, string name, out SmugNode outParent)
        {
            return (SmugFolder)LookupNode(inParent, name, out outParent, true);
        }

        /// <summary>
        /// Searches the local database for a child named name under inParent and returns it when
        /// found. Otherwise it searches numbered siblings of inParent, such as "Trips-1" and
        /// "Trips-2" next to "Trips", in order. When nothing matches it returns null and sets
        /// outParent to the container where a new node should go: the last sibling found, or a
        /// newly created next-numbered folder when that sibling already holds 5000 albums and
        /// folders combined. The same null is returned when cancelled, with outParent left as
        /// inParent or the last sibling reached.
        /// </summary>
        public static SmugNode LookupNode(SmugNode inParent, string name, out SmugNode outParent, bool isFolder)
        {
            // outParent keeps inParent when the node is found directly.
            outParent = inParent;
            SmugNode matchingNode;
            string incName = null;
            SmugFolder incFolder = null;
            SmugNode topLevelParent = null;
            SmugNode bottomLevelParent = inParent;
            using (DatabaseContext db = new DatabaseContext())
            {
                if (isFolder)
                    matchingNode = db.GetFolder(inParent.Uri, name);
                else
                    matchingNode = db.GetAlbum(inParent.Uri, name);
                if (matchingNode != null)
                    return matchingNode;

                // The first candidate sibling is the base of inParent's name plus the next
                // increment: "Trips" gives "Trips-1" and "Trips-1" gives "Trips-2".
                incName = IncrementName(StripIncrement(inParent.Name), inParent.Name);
                incFolder = db.GetFolder(inParent.ParentUri, incName);

                // The container that holds inParent and its siblings: a folder, or the root user
                // node when inParent's ParentUri is that user's Uri. It stays null otherwise, and
                // then no overflow folder can be created.
                topLevelParent = db.GetFolder(inParent.ParentUri);
                if(topLevelParent == null)
                {
                    // Takes the first user in the local database as the root.
                    SmugNode rootNode = db.GetUsers()[0];
                    if(rootNode.Uri == inParent.ParentUri)
                    {
                        topLevelParent = rootNode;
                    }
                }

                // Walks "name-1", "name-2" and so on under the same parent until a numbered
                // sibling does not exist or one of them holds the wanted node.
                while (incFolder != null)
                {
                    if (isFolder)
                        matchingNode = db.GetFolder(incFolder, name);
                    else
                        matchingNode = db.GetAlbum(incFolder, name);
                    if (matchingNode != null)
                        return matchingNode;

                    if (sCancelProcessing)
                        return null;

                    // Tracks the deepest existing sibling, which is where a new node goes when
                    // nothing is full.
                    bottomLevelParent = incFolder;
                    incName = IncrementName(StripIncrement(inParent.Name), incName);
                    incFolder = db.GetFolder(inParent.ParentUri, incName);
                }
            }

            if (sCancelProcessing)
                return null;

            if (incFolder == null) // didn't find an incremented folder to put it in
            {
                // For example, if "Trips" has no matching child, "Trips-1" exists with 5000
                // children and "Trips-2" does not, a folder "Trips-2" is created next to them and
                // becomes outParent.
                if (topLevelParent != null && bottomLevelParent is SmugFolder && (bottomLevelParent as SmugFolder).AlbumCount + (bottomLevelParent as SmugFolder).FolderCount >= 5000)
                {
                    // The overflow folder copies the privacy of the full sibling it continues.
                    outParent = DataController.CreateFolder(topLevelParent, incName, "", "", bottomLevelParent.Privacy, "None", null, null, null, Constants.FOLDER_SORT_METHOD.Name, Constants.FOLDER_SORT_DIRECTION.Ascending);
                    Snowplow.FolderOverflow(GetIncrement(incName));
                    string location = Snowplow.CreateNewLocation.HOME;
                    if(topLevelParent is SmugFolder)
                    {
                        location = Snowplow.CreateNewLocation.FOLDER;
                    }
                
                    Snowplow.NewFolderCreated(outParent, Snowplow.CreateNewSource.AUTO_UPLOAD, location, GetIncrement(incName));
                }
                else
                {
                    // With room left, the new node goes into the last existing sibling, or into
                    // inParent itself when there are no numbered siblings.
                    outParent = bottomLevelParent;
                }
            }

            // Null here always means "not found"; callers create the node under outParent.
            return null;
        }

        /// <summary>
        /// Tears down all watchers and timers, then starts again with no delay, so a scan runs as
        /// soon as the schedule allows.
        /// </summary>
        public static void RestartAutoUploadMonitoring()
        {
            StopAutoUploadMonitoring();
            StartAutoUploadMonitoring(0);
        }

        /// <summary>
        /// The default start waits for the debounce delay before the first scan.
        /// </summary>
        public static void StartAutoUploadMonitoring()
        {
            StartAutoUploadMonitoring(PROCESSING_DELAY);
        }

        /// <summary>
        /// Rebuilds the watchers from the configured locations and arms the scan timer. Calling it
        /// without a prior Stop adds a second set of watchers for the same paths.
        /// </summary>
        public static void StartAutoUploadMonitoring(long delay)
        {
            // The upload controller's schedule check runs first, before any watcher exists.
            UploadController.GetInstance().CheckAutoUploadSchedule();

            // Clears a cancel left by an earlier Stop so the coming scan, or a folder added by
            // hand, is not aborted at once.
            sCancelProcessing = false;
            List<string> autoUploadLocations = AppSettings.GetInstance().AutoUploadLocations;
            if (autoUploadLocations != null && autoUploadLocations.Count > 0)
            {
                // Creating watchers under the lock keeps a running scan from iterating the list
                // while it changes.
                lock (_fileSystemWatcherLock)
                {
                    foreach (string directory in autoUploadLocations)
                    {
                        FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();
                        // Locations that do not exist at start time get no watcher and are not
                        // scanned until monitoring is started again.
                        if (Directory.Exists(directory))
                        {
                            fileSystemWatcher.Path = directory;
                            fileSystemWatcher.IncludeSubdirectories = true;

                            // Watch for changes in LastWrite times, and
                            // the renaming of files or directories.
                            fileSystemWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                                NotifyFilters.LastWrite;

                            // Add event handlers.
                            fileSystemWatcher.Changed += OnChanged;
                            // Created and Changed share one handler, since both only need to
                            // trigger a rescan.
                            fileSystemWatcher.Created += OnChanged;
                            fileSystemWatcher.Renamed += OnRenamed;
                            fileSystemWatcher.Deleted += OnDeleted;

                            // Begin watching.
                            fileSystemWatcher.EnableRaisingEvents = true;

                            // Only watchers that were configured and enabled are kept, so the scan
                            // walks exactly the watched paths.
                            sFileSystemWatchers.Add(fileSystemWatcher);
                        }
                    }
                }
                // The timer is armed only when at least one location is configured.
                StartAutoUploadTimer(delay);
            }
        }

        /// <summary>
        /// Stops monitoring and asks any running scan to stop. The cancel flag is set first so a
        /// scan in progress starts returning early while this call waits on the watcher lock.
        /// </summary>
        public static void StopAutoUploadMonitoring()
        {
            sCancelProcessing = true;
            lock (_fileSystemWatcherLock)
            {
                foreach (FileSystemWatcher fileSystemWatcher in sFileSystemWatchers)
                {
                    fileSystemWatcher.EnableRaisingEvents = false;

                    // Remove event handlers.
                    fileSystemWatcher.Changed -= OnChanged;
                    fileSystemWatcher.Created -= OnChanged;
                    fileSystemWatcher.Renamed -= OnRenamed;
                    fileSystemWatcher.Deleted -= OnDeleted;

                    // Disposed watchers cannot be reused; Start creates new ones.
                    fileSystemWatcher.Dispose();
                }
                sFileSystemWatchers.Clear();
            }
            // Also drops the end-of-window timer, so no schedule recheck fires after stopping.
            DisposeAutoUploadTimer();
        }

        /// <summary>
        /// Replaces any pending timers with new one-shot timers. Without a time limit a single
        /// timer fires after delay and runs a scan that records a reprocess if one is already
        /// running. With a limit, the start timer fires after delay when inside the window, or at
        /// the next window start otherwise; a second timer fires one second after the window end to
        /// recheck the schedule.
        /// </summary>
        private static void StartAutoUploadTimer(long delay)
        {
            AppSettings appSettings = AppSettings.GetInstance();
            // Both branches dispose the old timers first, which is what makes repeated file events
            // push the scan back instead of stacking scans.
            if (appSettings.LimitAutoUploadTime)
            {
                lock (_autoUploadTimerLock)
                {
                    TimeSpan autoUploadStartTime = new TimeSpan(appSettings.AutoUploadStartTimeHours, appSettings.AutoUploadStartTimeMinutes, 0);
                    TimeSpan autoUploadEndTime = new TimeSpan(appSettings.AutoUploadEndTimeHours, appSettings.AutoUploadEndTimeMinutes, 0);

                    DisposeAutoUploadTimer();

                    // Start timer (overwrite delay if current time isn't valid by the time we get the time, just in case)
                    TimeSpan now = DateTime.Now.TimeOfDay;
                    // Inside the allowed window the caller's delay is kept unchanged.
                    long tmpDelay = delay;
                    if (!UploadUtils.IsValidAutoUploadTime())
                    {
                        // Outside the window the delay is the time until the window opens. For
                        // example, with a start of 22:00 and now 23:30 this is -1.5 hours, which
                        // becomes 22.5 hours after the wrap below.
                        tmpDelay = (long)(autoUploadStartTime - now).TotalMilliseconds;
                        if (tmpDelay < 0)
                        {
                            tmpDelay += 24 * 60 * 60 * 1000;
                        }
                    }
                    // Scans started from the limited-window timer pass false, so a trigger
                    // arriving during a running scan is dropped rather than queued.
                    sAutoUploadStartTimer = new Timer((stateInfo) => {
                        UploadUtils.ProcessWatchedDirectories(false);
                    }, null, tmpDelay, Timeout.Infinite);

                    // Start timer for end time
                    tmpDelay = (long)(autoUploadEndTime - now).TotalMilliseconds;
                    // The end time is reached either later today or tomorrow, so a negative
                    // difference wraps by one day in milliseconds.
                    if (tmpDelay < 0)
                    {
                        tmpDelay += 24 * 60 * 60 * 1000;
                    }

                    // Just to make sure we're one second after the scheduled end time
                    // Things will not be happy if we're checking just on or before the end time,
                    // and it would not work at all if we were at the same time and overwrote the previous timer
                    tmpDelay += 1000;

                    // This timer only rechecks the schedule and does not scan; a later start timer
                    // begins the next scan.
                    sAutoUploadEndTimer = new Timer((stateInfo) => {
                        UploadUtils.CheckAutoUploadSchedule();
                    }, null, tmpDelay, Timeout.Infinite);
                }
            }
            else
            {
                lock (_autoUploadTimerLock)
                {
                    DisposeAutoUploadTimer();
                    // With no time limit the scan always passes true, so an overlapping trigger
                    // schedules another scan after the current one.
                    sAutoUploadStartTimer = new Timer((stateInfo) => {
                        UploadUtils.ProcessWatchedDirectories(true);
                    }, null, delay, Timeout.Infinite);
                }
            }
        }
        
        /// <summary>
        /// Arms only the start timer, for 12 hours, and clears any end timer; used when a scan
        /// finishes with nothing pending.
        /// </summary>
        private static void StartLongAutoUploadTimer()
        {
            lock (_autoUploadTimerLock)
            {
                DisposeAutoUploadTimer();
                sAutoUploadStartTimer = new Timer((stateInfo) => {
                    UploadUtils.ProcessWatchedDirectories(true);
                }, null, PROCESSING_DELAY_LONG, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposes and clears both timers; safe to call again when they are already null. The lock
        /// is re-entrant, so callers that hold it can call this.
        /// </summary>
        private static void DisposeAutoUploadTimer()
        {
            lock (_autoUploadTimerLock)
            {
                if (sAutoUploadStartTimer != null)
                {
                    sAutoUploadStartTimer.Dispose();
                    sAutoUploadStartTimer = null;
                }
                if(sAutoUploadEndTimer != null)
                {
                    sAutoUploadEndTimer.Dispose();
                    sAutoUploadEndTimer = null;
                }
            }
        }

        /// <summary>
        /// Returns true when upload hours are not limited. Otherwise the start time is inclusive
        /// and the end time exclusive, and a window whose end is before its start spans midnight.
        /// </summary>
        public static bool IsValidAutoUploadTime()
        {
            AppSettings appSettings = AppSettings.GetInstance();
            if (appSettings.LimitAutoUploadTime)
            {
                TimeSpan autoUploadStartTime = new TimeSpan(appSettings.AutoUploadStartTimeHours, appSettings.AutoUploadStartTimeMinutes, 0);
                TimeSpan autoUploadEndTime = new TimeSpan(appSettings.AutoUploadEndTimeHours, appSettings.AutoUploadEndTimeMinutes, 0);

                TimeSpan now = DateTime.Now.TimeOfDay;

                if (autoUploadEndTime < autoUploadStartTime)
                {
                    // For example, with 22:00 to 06:00, 23:00 and 05:00 are inside and 12:00 is
                    // outside.
                    return now < autoUploadEndTime || now >= autoUploadStartTime;
                }
                else
                {
                    // With equal start and end times this branch applies and no time of day is
                    // inside the window.
                    return now >= autoUploadStartTime && now < autoUploadEndTime;
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps the controller's schedule check so the end timer can call it.
        /// </summary>
        public static void CheckAutoUploadSchedule()
        {
            UploadController.GetInstance().CheckAutoUploadSchedule();
        }

        // Define event handlers.
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            // e.Name is the path relative to the watched directory. Any event on a valid file type
            // other than Thumbs.db restarts the debounce timer.
            if (IsValidFileType(e.Name) && !e.Name.Contains("Thumbs.db"))
            {
                SmugLog.GetLogger().Log($"Auto Upload Notification: {e.FullPath} {e.ChangeType}");
                StartAutoUploadTimer(PROCESSING_DELAY);
            }
        }

        /// <summary>
        /// A rename of a tracked file updates its recorded path in place instead of starting a new
        /// scan, so an already queued or uploaded file is not uploaded again under the new name.
        /// </summary>
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
            // Renames to temporary names are ignored, so an editor's save-through-temp-file
            // sequence does not move recorded paths.
            if (IsValidFileType(e.Name) && !IsTempFile(e.FullPath))
            {
                SmugLog.GetLogger().Log("Auto Upload Notification: " + e.OldFullPath + " renamed to " + e.FullPath);

                // Both updates run even when the first succeeds, because the |= operator does not
                // short-circuit.
                bool found_uploads = false;
                using (DatabaseContext db = new DatabaseContext())
                {
                    // Moves queued records from the old path to the new one.
                    found_uploads |= db.UpdateUploadPath(e.OldFullPath, e.FullPath);
                    found_uploads |= db.UpdateCompletedPath(e.OldFullPath, e.FullPath);
                }

                if (found_uploads)
                {
                    // Watcher events arrive on thread-pool threads, so window updates are posted
                    // to the WPF dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        (Application.Current.MainWindow as MainWindow).RenameUpload(e.OldFullPath, e.FullPath);
                    });

                    // If the new full path is not an accepted type, the tracked upload is
                    // cancelled. Application.Current is passed as the source so OnDeleted skips
                    // its own type check.
                    if (!IsValidFileType(e.FullPath))
                        OnDeleted(Application.Current, e);
                }
                else
                {
                    // Untracked renames are treated like new files and trigger a rescan.
                    StartAutoUploadTimer(PROCESSING_DELAY);
                }
    
            }
        }

        /// <summary>
        /// Cancels uploads for a removed path. Events raised by a watcher must pass the type check;
        /// calls from OnRenamed use Application.Current as the source to bypass it.
        /// </summary>
        private static void OnDeleted(object source, FileSystemEventArgs e)
        {
            if (source == Application.Current || IsValidFileType(e.FullPath))
            {
                SmugLog.GetLogger().Log("Auto Upload Notification: " + e.FullPath + " deleted");
                // A directory cancels every upload the database holds under its path; any other
                // path cancels the single upload with that path.
                if (IsDirectory(new FileInfo(e.FullPath)))
                {
                    List<SmugUpload> uploads;
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        // The list is read before posting to the UI thread, so the database
                        // context is disposed before the window code runs.
                        uploads = db.GetUploadsInDirectory(e.FullPath);
                    }

                    if (uploads != null && uploads.Count > 0)
                    {
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            foreach (SmugUpload upload in uploads)
                            {
                                (Application.Current.MainWindow as MainWindow).CancelUpload(upload.Path);
                            }
                        });
                    }
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        (Application.Current.MainWindow as MainWindow).CancelUpload(e.FullPath);
                    });
                }
            }
        }

        // Separated so the caller can lock before calling this
        private static string FindOrCreateWindowsAutoUploadFolder()
        {
            // Returns the URI of the remote auto-upload folder, or null when it cannot be
            // confirmed or created. Every error path returns null instead of creating a folder, so
            // one that merely could not be checked is not duplicated.
            try
            {
                string targetUri = AppSettings.GetInstance().AutoUploadFolderUri;
                var authorization = Authorization.GetAuthorization();
                string folderName = Resources.autoupload_folder;

                // A cached URI is checked against the server; if the folder is gone, the cache is
                // cleared and saved before searching.
                if (targetUri != null)
                {
                    // Verify the cached URI still points to a valid folder on the server
                    try
                    {
                        if (FolderApi.Exists(authorization.GetApiAuthentication(), targetUri))
                            return targetUri;
                        else
                        {
                            SmugLog.GetLogger().Log("Cached AutoUploadFolderUri does not exist, clearing cache and searching for existing folder");
                            targetUri = null;
                            AppSettings.GetInstance().AutoUploadFolderUri = null;
                            AppSettings.GetInstance().Save();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed check ends the attempt instead of falling through to creation.
                        SmugLog.GetLogger().LogError("Error checking cached AutoUploadFolderUri, aborting to avoid duplicate creation.", e);
                        return null;
                    }
                }

                // Search server for existing "Windows Auto Upload" folder before creating a new one
                try
                {
                    // Folders returned by FolderApi.GetFolders are matched by exact name against
                    // the autoupload_folder resource, and the first match wins.
                    var folders = FolderApi.GetFolders(authorization.GetApiAuthentication());
                    foreach (var folder in folders)
                    {
                        if (folder.Name == folderName)
                        {
                            SmugLog.GetLogger().Log("Found existing Windows Auto Upload folder on server: " + folder.Uri);
                            return folder.Uri;
                        }
                    }
                    SmugLog.GetLogger().Log("No existing Windows Auto Upload folder found on server, safe to create new one");
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError("Error searching for existing folder on server, aborting to avoid duplicate creation.", e);
                    return null;
                }

                SmugUser user;
                using (DatabaseContext db = new DatabaseContext())
                {
                    user = db.GetUser(authorization.Nickname);
                }
                // A new folder is created only when the user is in the local database and an
                // internet connection is present.
                if (user != null && NetworkUtils.HasInternetConnection())
                {
                    SmugLog.GetLogger().Log("Creating new Windows Auto Upload folder");
                    // The auto-upload folder is created under the user's root as Private, sorted
                    // by name ascending.
                    var smugFolder = DataController.CreateFolder(user, folderName, "", "", "Private", "None", null, null, null, Constants.FOLDER_SORT_METHOD.Name, Constants.FOLDER_SORT_DIRECTION.Ascending);
                    Snowplow.NewFolderCreated(smugFolder, Snowplow.CreateNewSource.AUTO_UPLOAD, Snowplow.CreateNewLocation.HOME, 0);
                    // Returns null when creation produced no folder.
                    return smugFolder?.Uri;
                }
                return null;
            }
            catch (Exception ex)
            {
                SmugLog.GetLogger().LogError(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs one auto-upload pass over every watched directory and queues new or changed files.
        /// processIfBusy decides whether a trigger that arrives during a running pass schedules
        /// another one. After a full pass it arms either the 15-second timer, when such a trigger
        /// arrived, or the 12-hour timer. Early returns leave no new scan timer from this call, so
        /// the next pass waits for a watcher event or a restart.
        /// </summary>
        private static void ProcessWatchedDirectories(bool processIfBusy = true)
        {
            // Outside the allowed hours nothing runs and no timer is rearmed here; the
            // end-of-window and start timers cover the schedule.
            if (!IsValidAutoUploadTime())
            {
                return;
            }

            // Temporary failures are reset on every trigger, even when the pass is skipped because
            // another is running.
            UploadController.GetInstance().ResetTempFailed();

            // Check _processingLock to directly tell whether the uploads are blocked, so it doesn't add 400 retries + timer delay
            // UploadController.GetInstance().CloseForAutoUpload + IsBusy are useful for when a single upload is resolving though, and _processingLock is released per-upload
            if (sIsProcessing)
            {
                // The trigger is remembered instead of waiting for the lock, so the running pass
                // rearms the short timer when it finishes.
                if (processIfBusy)
                    sImmediateReprocess = true;
                return;
            }

            lock (_processingLock)
            {
                // A pending Stop aborts the pass before it starts; the finally block below does
                // not run on this path, so the flag stays set.
                if(sCancelProcessing)
                {
                    return;
                }
                sIsProcessing = true;

                try
                {
                    SmugLog.GetLogger().Log("ProcessWatchedDirectories...");

                    // Without an upload connection the pass ends here; the finally block still
                    // clears the busy and cancel flags.
                    if (!NetworkUtils.HasUploadConnection())
                    {
                        SmugLog.GetLogger().Log("Unable to establish upload connection for auto upload");
                        return;
                    }

                    // The folder URI is saved to settings on each pass so later passes can verify
                    // it instead of searching.
                    string targetUri = FindOrCreateWindowsAutoUploadFolder();
                    if (targetUri == null)
                    {
                        SmugLog.GetLogger().Log("Unable to auto upload because target uri is null");
                        return;
                    }


                    AppSettings appSettings = AppSettings.GetInstance();
                    appSettings.AutoUploadFolderUri = targetUri;
                    appSettings.Save();

                    if (sCancelProcessing)
                        return;

                    // Refresh collection
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        // Refreshing the user's tree first gives AddDirectory current names and
                        // counts for lookups and overflow checks.
                        SmugUser user = db.GetUser(Authorization.GetAuthorization().Nickname);
                        if (user != null)
                        {
                            RefreshController.Refresh(user, true);
                        }
                    }

                    if (sCancelProcessing)
                        return;

                    // Get folder node and check if it exists
                    SmugFolder targetFolder = null;
                    // The target folder is read from the local database filled by the refresh
                    // above.
                    using (DatabaseContext db = new DatabaseContext())
                    {
                        targetFolder = db.GetFolder(targetUri);
                    }

                    if (sCancelProcessing)
                        return;

                    // Current upload limits are checked before any file is tested against the
                    // supported-type lists.
                    UploadLimitUtils.CheckUploadLimits();

                    if (sCancelProcessing)
                        return;

                    // folderDepthErrors marks any watched location over the depth limit in this
                    // pass; newFolderDepthErrors marks one not already listed in settings.
                    int skippedRaws = 0;
                    bool folderDepthErrors = false;
                    bool newFolderDepthErrors = false;

                    List<SmugUpload> newUploads = new List<SmugUpload>();
                    // Holding the watcher lock keeps StopAutoUploadMonitoring from disposing the
                    // watchers while their paths are being walked.
                    lock (_fileSystemWatcherLock)
                    {
                        // updating number of skipped RAWs from auto upload
                        AppSettings.GetInstance().SkippedRAWsFromAutoUpload = 0;
                        // The skipped-RAW count is zeroed before the walk and the new total is
                        // stored after it.
                        AppSettings.GetInstance().Save();

                        foreach (FileSystemWatcher fileSystemWatcher in sFileSystemWatchers)
                        {
                            if (sCancelProcessing)
                                return;
                            
                            try
                            {
                                int watcherSkippedRaws = 0;
                                // Each watched root goes into the same target folder, and all new
                                // uploads are collected into one list so they are saved and queued
                                // together.
                                UploadUtils.AddDirectory(targetFolder, fileSystemWatcher.Path, newUploads, out watcherSkippedRaws, true);
                                // Raw uploads happen across all watched folders. You technically can't tell specific watchers have raws and limit skipped raws per-folder
                                // Add the raws this watcher has to the total
                                skippedRaws += watcherSkippedRaws;

                            }
                            catch (FolderDepthLimitException)
                            {
                                // A location over the depth limit is recorded and reported, and
                                // the loop moves on to the next watched location.
                                folderDepthErrors = true;
                                Snowplow.FolderDepthLimitHit();
                                // The setting may be null before the first error, so a new list is
                                // created.
                                List<string> folderDepthErrorLocations = AppSettings.GetInstance().FolderDepthErrorLocations;
                                if (folderDepthErrorLocations == null)
                                    folderDepthErrorLocations = new List<string>();
                                // Each path is listed once; only a newly listed path counts as a
                                // new error.
                                if (!folderDepthErrorLocations.Contains(fileSystemWatcher.Path))
                                {
                                    folderDepthErrorLocations.Add(fileSystemWatcher.Path);
                                    newFolderDepthErrors = true;
                                }

                                AppSettings.GetInstance().FolderDepthErrorLocations = folderDepthErrorLocations;
                                AppSettings.GetInstance().Save();
                                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                                {
                                    (Application.Current.MainWindow as MainWindow).OnFolderDepthLimitErrorsChanged();
                                });
                            }
                        }
                    }

                    AppSettings.GetInstance().SkippedRAWsFromAutoUpload = skippedRaws;
                    AppSettings.GetInstance().Save();

                    // Notifications run on the UI thread after the walk. A new depth error shows
                    // its notification; a clean pass clears any stored error locations; a pass
                    // with only known errors shows neither. The RAW upsell and skipped-RAW checks
                    // run in every case.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                    {
                        // Only show new notification stuff if we're not in an error state
                        if (!folderDepthErrors || newFolderDepthErrors)
                        {
                            if(newFolderDepthErrors) {
                                (Application.Current.MainWindow as MainWindow).ShowFolderDepthLimitErrorNotification();
                            }
                            else if (!folderDepthErrors) { // wiped folderDepthErrorLocations, but "Don't show again"/snooze from settings could still be set
                                // The stored list is cleared in place, then the settings are saved
                                // and the window is told the errors changed.
                                var folderDepthErrorLocations = AppSettings.GetInstance().FolderDepthErrorLocations;
                                if(folderDepthErrorLocations != null) {
                                    folderDepthErrorLocations.Clear();
                                    AppSettings.GetInstance().Save();
                                    (Application.Current.MainWindow as MainWindow).OnFolderDepthLimitErrorsChanged();
                                }
                            }
                            
                        }
                    
                        (Application.Current.MainWindow as MainWindow).ShowRawUpsellNotification();
                        (Application.Current.MainWindow as MainWindow).CheckForSkippedRaws();

                    });
                    // A cancel here drops the collected uploads before they reach the database.
                    if (sCancelProcessing)
                        return;
                    
                    // Uploads are stored in the database first, then shown in the window, then
                    // handed to the controller.
                    if (newUploads.Count > 0)
                    {
                        using (DatabaseContext db = new DatabaseContext())
                        {
                            db.AddUploads(newUploads);
                        }

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
                        {
                            (Application.Current.MainWindow as MainWindow).AddAutoUploads(newUploads);
                        });

                        // Locking the controller instance keeps the reset and the add together as
                        // one step.
                        lock (UploadController.GetInstance())
                        {
                            UploadController.GetInstance().ResetTempFailed();
                            UploadController.GetInstance().Add(newUploads);
                        }
                        
                        int photoCount = 0;
                        int videoCount = 0;

                        // Each upload is counted as a video when its lower-cased extension occurs
                        // in the supported-video list and as a photo otherwise, and the totals are
                        // reported through Snowplow.QueueUpload.
                        string supportedVideo = Constants.GetSupportedVideos(AppSettings.GetInstance().UploadLimits);
        
                        foreach(SmugUpload upload in newUploads)
                        {
                            string ext = Path.GetExtension(upload.Path);
                            if(ext != null)
                            {
                                ext = ext.ToLowerInvariant();
                                if (supportedVideo.Contains(ext))
                                {
                                    ++videoCount;
                                }
                                else
                                {
                                    ++photoCount;
                                }
                            }
                        }

                        Snowplow.QueueUpload(Snowplow.UploadType.AUTO_UPLOAD, photoCount, videoCount);
                    }
                    if (sCancelProcessing)
                        return;

                
                    // Start timer while we are executing with lock, to ensure old timer-delay-task (still in _processingLock)
                    // will not be run after the lock is released and a new timer starts (incrementer will not validate timestamp against modified time) 
                    if (sImmediateReprocess)
                    {
                        // The reprocess flag is consumed here, so a single pending trigger leads
                        // to a single extra pass.
                        sImmediateReprocess = false;
                        // The timer is rearmed while the processing lock is still held, so the
                        // next pass cannot start until this one has released it.
                        StartAutoUploadTimer(PROCESSING_DELAY);
                    }
                    else
                    {
                        // Set a really long timer to run directories longer than 15 seconds / when there are no changed events
                        StartLongAutoUploadTimer();
                    }
                }
                catch (Exception e)
                {
                    // Errors end the pass without rearming a timer; the finally block still runs.
                    SmugLog.GetLogger().LogError(e);
                }
                finally
                {
                    sIsProcessing = false;
                    // Clearing the cancel flag here also clears a Stop issued during the pass, so
                    // later passes and manual adds are not aborted.
                    sCancelProcessing = false;
                }
            }
        }

        /// <summary>
        /// Removes a trailing "-number" suffix: "Trips-2" gives "Trips", while "Trips" and "A-B"
        /// are unchanged. A dash at the first position is not treated as a suffix. A name such as
        /// "2020-05" is read as "2020" with a suffix.
        /// </summary>
        private static string StripIncrement(string name)
        {
            int dash = name.LastIndexOf("-");
            try
            {
                if (dash > 0)
                {
                    int x = 0;
                    // Only a suffix that parses as an integer is removed.
                    if (int.TryParse(name.Substring(dash + 1), out x))
                    {
                        return name.Substring(0, dash);
                    }
                }
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError(e);
            }
            return name;
        }

        /// <summary>
        /// Returns the name after name in the sequence baseName, baseName-1, baseName-2. For
        /// example, ("Trips", "Trips") gives "Trips-1" and ("Trips", "Trips-4") gives "Trips-5".
        /// </summary>
        private static string IncrementName(string baseName, string name)
        {
            SmugLog.GetLogger().Log("Increment name: " + baseName + " == " + name);
            if (baseName == name)
                return baseName + "-1";
            try
            {
                int x = 0;
                // The ending starts after baseName and one separator character. A name no longer
                // than baseName makes Substring throw, which is logged and falls back below.
                string nameEnding = name.Substring(baseName.Length + 1); // 1 for '-'
                SmugLog.GetLogger().Log("Increment name ending: " + nameEnding);
                if (int.TryParse(nameEnding, out x))
                {
                    // The part of name before the suffix is kept and the parsed number is
                    // increased by one.
                    return name.Substring(0, baseName.Length) + "-" + (++x).ToString();
                }
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError(e);
            }
            // A name whose ending is not a number, or that was too short, gets "-1" appended, so
            // "Trips-x" becomes "Trips-x-1".
            return name + "-1";
        }

        /// <summary>
        /// Returns the trailing "-number" suffix of a name, using the same parsing as
        /// StripIncrement: "Trips-3" gives 3.
        /// </summary>
        private static int GetIncrement(string name)
        {
            int dash = name.LastIndexOf("-");
            try
            {
                if (dash > 0)
                {
                    int x = 0;
                    if (int.TryParse(name.Substring(dash + 1), out x))
                    {
                        return x;
                    }
                }
            }
            catch (Exception e)
            {
                SmugLog.GetLogger().LogError(e);
            }
            // Names without a numeric suffix report 0, the value also passed for a first,
            // unnumbered folder.
            return 0;
        }
    }
}
