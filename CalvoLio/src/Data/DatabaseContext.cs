/*
 * Stores the client's local state in a SQLite file through Entity Framework Core: users, folders,
 * albums, queued uploads and completed uploads. Most methods change tracked entities and call
 * SaveChanges at once, so each call writes its own change. The clear and bulk status methods
 * instead run raw SQL against tables named after the DbSet properties, bypassing the change
 * tracker. Folders and albums form a tree linked by ParentUri and are looked up by Uri, and
 * uploads point at albums through AlbumUri. An upload moves from Uploads to Completed through
 * ArchiveSuccessful, which removes and inserts in a single save.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CalvoLio.Data
{
    /// <summary>
    /// Every method works on this instance's change tracker, and those that call SaveChanges write
    /// all pending changes tracked here, not only the ones they made themselves.
    /// </summary>
    public class DatabaseContext : DbContext
    {
        DbSet<SmugAlbum> Albums { get; set; }

        DbSet<SmugFolder> Folders { get; set; }

        DbSet<SmugUser> Users { get; set; }

        DbSet<SmugUpload> Uploads { get; set; }

        DbSet<SmugCompleted> Completed { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // OnConfiguring runs per context instance, so each instance builds its own connection
            // object to the file at the path StorageUtils returns; the connection string builder
            // escapes the path, so spaces or semicolons in it survive.
            SqliteConnection sqliteConnection = new SqliteConnection(new SqliteConnectionStringBuilder() { 
                DataSource = StorageUtils.GetLocalApplicationDatabasePath()
            }.ToString());
            optionsBuilder.UseSqlite(sqliteConnection);
        }

        public void ClearDatabase()
        {
            // Table names are taken from the DbSet property names, which matches EF Core's default
            // of naming a table after its DbSet property, so renaming a property or mapping a
            // table to another name breaks these statements. The deletes bypass the change
            // tracker, so entities loaded earlier in this context stay tracked as if their rows
            // still existed.
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugUser>>(() => Users));
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugFolder>>(() => Folders));
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugAlbum>>(() => Albums));
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugUpload>>(() => Uploads));
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugCompleted>>(() => Completed));
        }

        public void ClearUploads()
        {
            // Only the queue is emptied; the Completed archive, users and the folder tree stay.
            Database.ExecuteSqlRaw("DELETE FROM " + AppUtils.GetPropertyName<DbSet<SmugUpload>>(() => Uploads));
        }

        public void Add(List<SmugNode> nodes, bool persist)
        {
            // The entity type is chosen from the first node alone, and Cast throws
            // InvalidCastException at the first later node of another type, for example a folder
            // followed by an album. An empty list goes straight to the optional save.
            if (nodes.Count > 0)
            {
                if (nodes[0] is SmugFolder) {
                    AddFolders(new List<SmugFolder>(nodes.Cast<SmugFolder>()));
                } else if (nodes[0] is SmugAlbum)
                {
                    AddAlbums(new List<SmugAlbum>(nodes.Cast<SmugAlbum>()));
                }
                else
                {
                    App.Logger.LogFatal(new Exception("Unknown type in Add"));
                }
            }

            // AddFolders and AddAlbums call SaveChanges themselves, so the nodes are written even
            // when persist is false; this extra save only writes other pending changes.
            if (persist)
            {
                SaveChanges();
            }
        }

        public void Remove(List<SmugNode> nodes, bool persist)
        {
            if (nodes.Count > 0)
            {
                if (nodes[0] is SmugFolder)
                {
                    RemoveFolders(new List<SmugFolder>(nodes.Cast<SmugFolder>()));
                }
                else if (nodes[0] is SmugAlbum)
                {
                    RemoveAlbums(new List<SmugAlbum>(nodes.Cast<SmugAlbum>()));
                }
                else
                {
                    App.Logger.LogFatal(new Exception("Unknown type in Remove"));
                }
            }

            // As in Add, the typed helpers have already saved the removal by this point.
            if (persist)
            {
                SaveChanges();
            }
        }

        public void Update(List<SmugNode> nodes, bool persist)
        {
            if (nodes.Count > 0)
            {
                if (nodes[0] is SmugFolder)
                {
                    UpdateFolders(new List<SmugFolder>(nodes.Cast<SmugFolder>()));
                }
                else if (nodes[0] is SmugAlbum)
                {
                    UpdateAlbums(new List<SmugAlbum>(nodes.Cast<SmugAlbum>()));
                }
                else
                {
                    App.Logger.LogFatal(new Exception("Unknown type in Update"));
                }
            }

            if (persist)
            {
                SaveChanges();
            }
        }

        public void AddUser(SmugUser user)
        {
            Users.Add(user);
            SaveChanges();
        }

        public void RemoveUser(SmugUser user)
        {
            Users.Remove(user);
            SaveChanges();
        }

        public void UpdateUser(SmugUser user)
        {
            Users.Update(user);
            SaveChanges();
        }

        /// <summary>
        /// The user is looked up again by Nickname rather than by key; a tracking query hands back
        /// the instance already tracked for that row, if any, without overwriting its property
        /// values.
        /// </summary>
        public SmugUser ReloadUser(SmugUser user)
        {
            return GetUser(user.Nickname);
        }

        public SmugUser GetUser(string nickname)
        {
            // SingleOrDefault gives null when no user has the nickname and throws
            // InvalidOperationException when two or more do.
            return Users.Where(u => u.Nickname == nickname).SingleOrDefault();
        }

        public List<SmugUser> GetUsers()
        {
            // Enumerating the DbSet loads the whole Users table into a new list, in no stated
            // order.
            return new List<SmugUser>(Users);
        }

        public void AddFolders(List<SmugFolder> folders)
        {
            try
            {
                // If any folder breaks a constraint the whole save fails, because SaveChanges runs
                // as one transaction, and the catch below then sorts each folder into add or
                // update by its Uri.
                Folders.AddRange(folders);
                SaveChanges();
            }
            catch (DbUpdateException ex) when ((ex.InnerException as SqliteException)?.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
            {
                // SQLite result code 19 is SQLITE_CONSTRAINT. Other database errors, and failures
                // that have no SqliteException inside, go up to the caller.
                if (ex.InnerException is SqliteException)
                {
                    SqliteException sqliteException = (SqliteException) ex.InnerException;
                    if (sqliteException.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT) // Unique constraint exception while adding
                    {
                        SmugLog.GetLogger().LogError("Unique constraint failed while adding folders, reconciling...", sqliteException);
                        foreach (SmugFolder folder in folders)
                        {
                            // Example: for folders A, B and C where only B's Uri is already
                            // stored, A and C are added, B is updated, and a single save then
                            // writes all three.
                            SmugFolder dupeCheck = GetFolder(folder.Uri);
                            if (dupeCheck == null)
                            {
                                SmugLog.GetLogger().Log("Adding folder " + folder.Uri);
                                Folders.Add(folder);
                            }
                            else
                            {
                                SmugLog.GetLogger().Log("Updating folder " + folder.Uri);
                                Folders.Update(folder);
                            }
                        }
                        SaveChanges();
                    }
                }
            }
        }

        public void RemoveFolders(List<SmugFolder> folders)
        {
            Folders.RemoveRange(folders);
            SaveChanges();
        }

        public void UpdateFolders(List<SmugFolder> folders)
        {
            // UpdateRange marks every property of each folder as modified, so whole rows are
            // written rather than only the changed columns.
            Folders.UpdateRange(folders);
            SaveChanges();
        }

        public SmugFolder ReloadFolder(SmugFolder folder)
        {
            // Same lookup as GetFolder(string) on the folder's Uri; it throws if more than one row
            // shares that Uri.
            return Folders.Where(f => f.Uri == folder.Uri).SingleOrDefault();
        }

        public SmugFolder GetFolder(string uri)
        {
            return Folders.Where(f => f.Uri == uri).SingleOrDefault();
        }

        public SmugFolder GetFolder(SmugFolder parent, string name)
        {
            // Several folders may share a parent and name; the first row the database returns
            // wins, and no OrderBy fixes which one. parent must not be null, since its Uri is read
            // while the query is built.
            List<SmugFolder> results = Folders.Where(f => f.ParentUri == parent.Uri && f.Name == name).ToList();
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        public SmugFolder GetFolder(string parentUri, string name)
        {
            List<SmugFolder> results = Folders.Where(f => f.ParentUri == parentUri && f.Name == name).ToList();
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        public List<SmugFolder> GetFolders(SmugNode node)
        {
            // Only direct children are returned, folders whose ParentUri equals the node's Uri;
            // albums under the same node come from GetAlbums.
            return Folders.Where(f => f.ParentUri == node.Uri).ToList();
        }

        public void AddAlbums(List<SmugAlbum> albums)
        {
            try
            {
                // Same add-then-reconcile flow as AddFolders, applied to the Albums table.
                Albums.AddRange(albums);
                SaveChanges();
            }
            catch (DbUpdateException ex) when ((ex.InnerException as SqliteException)?.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT)
            {
                if (ex.InnerException is SqliteException)
                {
                    SqliteException sqliteException = (SqliteException)ex.InnerException;
                    if (sqliteException.SqliteErrorCode == SQLitePCL.raw.SQLITE_CONSTRAINT) // Unique constraint exception while adding
                    {
                        SmugLog.GetLogger().LogError("Unique constraint failed while adding albums, reconciling...", sqliteException);
                        foreach (SmugAlbum album in albums)
                        {
                            SmugAlbum dupeCheck = GetAlbum(album.Uri);
                            if (dupeCheck == null)
                            {
                                SmugLog.GetLogger().Log("Adding album " + album.Uri);
                                Albums.Add(album);
                            }
                            else
                            {
                                SmugLog.GetLogger().Log("Updating album " + album.Uri);
                                Albums.Update(album);
                            }
                        }
                        SaveChanges();
                    }
                }
            }
        }

        public void RemoveAlbums(List<SmugAlbum> albums)
        {
            Albums.RemoveRange(albums);
            SaveChanges();
        }

        public void UpdateAlbums(List<SmugAlbum> albums)
        {
            Albums.UpdateRange(albums);
            SaveChanges();
        }

        public SmugAlbum ReloadAlbum(SmugAlbum album)
        {
            return Albums.Where(a => a.Uri == album.Uri).SingleOrDefault();
        }

        public List<SmugAlbum> GetAlbums(SmugNode node)
        {
            return Albums.Where(a => a.ParentUri == node.Uri).ToList();
        }

        public SmugAlbum GetAlbum(string uri)
        {
            return Albums.Where(a => a.Uri == uri).SingleOrDefault();
        }

        public SmugAlbum GetAlbum(SmugFolder parent, string name)
        {
            // As with GetFolder(parent, name), the first of any matching albums is returned, or
            // null when none match.
            List<SmugAlbum> results = Albums.Where(a => a.ParentUri == parent.Uri && a.Name == name).ToList();
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        public SmugAlbum GetAlbum(string parentUri, string name)
        {
            List<SmugAlbum> results = Albums.Where(a => a.ParentUri == parentUri && a.Name == name).ToList();
            if (results.Count > 0)
            {
                return results[0];
            }

            return null;
        }

        public void AddUpload(SmugUpload upload)
        {
            Uploads.Add(upload);
            SaveChanges();
        }

        public void AddUploads(List<SmugUpload> uploads)
        {
            Uploads.AddRange(uploads);
            SaveChanges();
        }

        public void RemoveUpload(SmugUpload upload)
        {
            Uploads.Remove(upload);
            SaveChanges();
        }

        public void RemoveUploads(List<SmugUpload> uploads)
        {
            Uploads.RemoveRange(uploads);
            SaveChanges();
        }

        public void UpdateUpload(SmugUpload upload)
        {
            try
            {
                // Any failure is logged and swallowed, so callers cannot tell whether the row was
                // written, and an upload whose save failed stays tracked as modified until the
                // next SaveChanges.
                Uploads.Update(upload);
                SaveChanges();
            }
            catch(Exception ex)
            {
                SmugLog.GetLogger().LogError(ex);
            }
        }

        public void UpdateUploads(List<SmugUpload> uploads)
        {
            Uploads.UpdateRange(uploads);
            SaveChanges();
        }

        public bool UpdateUploadPath(string oldPath, string newPath)
        {
            // Paths are matched as exact strings. Example: two uploads at oldPath both get newPath
            // in one save and the result is true; with no match the save still runs on an empty
            // list and the result is false.
            List<SmugUpload> updates = Uploads.Where(u => u.Path == oldPath).ToList();
            foreach (SmugUpload upload in updates)
            {
                upload.Path = newPath;
            }
            UpdateUploads(updates);
            return updates.Count > 0;
        }

        public SmugUpload ReloadUpload(SmugUpload upload)
        {
            return Uploads.Where(u => u.ID == upload.ID).SingleOrDefault();
        }

        public List<SmugUpload> GetUploads()
        {
            // Oldest DateQueued first, with the sort done by the database.
            return new List<SmugUpload>(Uploads.OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetTempFailed()
        {
            // Temp-failed means FAILED with PermFailed false. Calling ToList before OrderBy makes
            // the sort run in memory, giving the same oldest-first order.
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.FAILED && u.PermFailed == false)).ToList().OrderBy(item => item.DateQueued));
        }

        public void RequeueTempFailedUploads()
        {
            // Raw SQL runs outside the change tracker, so entities already loaded in this context
            // keep their old Status and FailureMessage until they are reloaded. The literals 0 and
            // 1 are taken to be the stored values of STATUS.QUEUED and FAILED; if the enum is
            // renumbered, this statement has to change with it.
            Database.ExecuteSqlRaw("UPDATE " + AppUtils.GetPropertyName<DbSet<SmugUpload>>(() => Uploads) + " SET Status = 0, FailureMessage = NULL WHERE Status = 1 AND PermFailed = 0");
        }

        public void TempFailAutoUploads(string message)
        {
            // The message is sent as a SQL parameter through the {0} placeholder rather than
            // spliced into the text, and null becomes an empty string. Under the status numbering
            // noted for RequeueTempFailedUploads, every queued auto upload becomes failed while
            // PermFailed is left untouched, so a later requeue restores those with PermFailed at
            // 0.
            Database.ExecuteSqlRaw("UPDATE " + AppUtils.GetPropertyName<DbSet<SmugUpload>>(() => Uploads) + " SET Status = 1, FailureMessage = {0} WHERE AutoUpload = 1 AND Status = 0", message ?? string.Empty);
        }

        public List<SmugUpload> GetUploadsInDirectory(string path)
        {
            // This is a plain string prefix match: a path of C:\Pics matches files in its
            // subfolders and also C:\Pics2\a.jpg.
            return new List<SmugUpload>(Uploads.Where(u => u.Path.StartsWith(path)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetUpload(string path)
        {
            // Every upload whose Path is exactly equal is returned, so a file queued twice gives
            // two entries.
            return new List<SmugUpload>(Uploads.Where(u => u.Path.Equals(path)));
        }

        public List<SmugUpload> GetPendingUploads(SmugAlbum album)
        {
            // Queued uploads for one album, matched through AlbumUri and oldest first.
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.QUEUED && u.AlbumUri == album.Uri)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetDuplicateUploads(SmugAlbum album)
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.DUPLICATE && u.AlbumUri == album.Uri)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetDuplicateUploads()
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.DUPLICATE)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetFailedUploads(SmugAlbum album)
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.FAILED && u.AlbumUri == album.Uri)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetFailedUploads()
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.FAILED)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetSuccessfulUploads(SmugAlbum album)
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.SUCCESSFUL && u.AlbumUri == album.Uri)).OrderBy(item => item.DateQueued));
       }

        public List<SmugUpload> GetSuccessfulUploads()
        {
            return new List<SmugUpload>(Uploads.Where(u => (u.Status == SmugUpload.STATUS.SUCCESSFUL)).OrderBy(item => item.DateQueued));
        }

        public List<SmugUpload> GetInQueueAutoUpload(string path)
        {
            // Exact path plus the AutoUpload flag, checked on the live queue;
            // GetCompletedAutoUpload asks the same of the archive, so the pair covers both tables.
            return Uploads.Where(u => u.Path == path && u.AutoUpload == true).ToList();
        }

        public List<SmugCompleted> GetCompletedAutoUpload(string path)
        {
            return Completed.Where(u => u.Path == path && u.AutoUpload == true).ToList();
        }

        public void UpdateCompleted(List<SmugCompleted> completed)
        {
            Completed.UpdateRange(completed);
            SaveChanges();
        }

        public bool UpdateCompletedPath(string oldPath, string newPath)
        {
            // Same exact-path rename as UpdateUploadPath, applied to the archive, with the same
            // true or false result.
            List<SmugCompleted> updates = Completed.Where(c => c.Path == oldPath).ToList();
            foreach (SmugCompleted upload in updates)
            {
                upload.Path = newPath;
            }
            UpdateCompleted(updates);
            return updates.Count > 0;
        }

        public void RemoveCompleted(SmugAlbum album)
        {
            // Every archived record whose AlbumUri matches is deleted; queued uploads for the
            // album are left alone.
            List<SmugCompleted> completed = Completed.Where(c => c.AlbumUri == album.Uri).ToList();
            Completed.RemoveRange(completed);
            SaveChanges();
        }

        public void ArchiveSuccessful()
        {
            // The cast selects the SmugAlbum overload, because a bare null would be ambiguous
            // between it and the SmugUpload overload.
            ArchiveSuccessful((SmugAlbum)null);
        }

        public void ArchiveSuccessful(SmugAlbum album)
        {
            // A null album archives the successful uploads of every album.
            List<SmugUpload> successful = album == null ? GetSuccessfulUploads() : GetSuccessfulUploads(album);
            // Removal and insertion are written by one SaveChanges, which EF Core wraps in a
            // single transaction, so a record never ends up in both tables or in neither. Example:
            // three successful uploads give three deletions and three new Completed rows in one
            // save.
            Uploads.RemoveRange(successful);
            List<SmugCompleted> completed = new List<SmugCompleted>(successful.Count);
            foreach (SmugUpload upload in successful)
            {
                completed.Add(SmugCompleted.FromUpload(upload));
            }
            Completed.AddRange(completed);
            SaveChanges();
        }

        public void ArchiveSuccessful(SmugUpload upload)
        {
            // The upload is archived whatever its Status, since nothing here checks that it
            // succeeded, and both the deletion and the new Completed row go out in the same save.
            Uploads.Remove(upload);
            Completed.Add(SmugCompleted.FromUpload(upload));
            SaveChanges();
        }
    }
}
