/*
 * Looks for a newer version of the app and hands it to the UI. Store installs ask the Store API,
 * and that path downloads and installs packages silently. Other installs run a background check at
 * most every four hours. That check fetches JSON version info, downloads the installer, verifies
 * its MD5 and records it as a pending update in the shared AppSettings instance. Whenever a
 * pending update is recorded, the caller's callback is queued on the UI dispatcher.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using CalvoLio.Library.Utils;
using Windows.Services.Store;

namespace CalvoLio.Utils {
  public class UpdateUtils {
    /// <summary>
    /// Four hours, or 14400 seconds. CheckForUpdate compares it with the seconds elapsed since the
    /// last saved check.
    /// </summary>
    private const long CHECK_INTERVAL_IN_SECONDS = 4 * 60 * 60;
    private const string VERSIONCHECK_URL = "https://updates.example/services/desktop/uploader/windows/index.mg";

    /// <summary>
    /// Registers the process with Windows for relaunch. The Store path calls it after a completed
    /// silent download and just before the install, which may close the app.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern uint RegisterApplicationRestart(string pwsCommandLine, RestartFlags dwFlags);

    /**
     * Download update version information
     * Download new version, if any
     * Call onUpdate if there is new pending update that was not called yet
     */

    public static void CheckForUpdateOnThread(Dispatcher dispatcher, Action callback) {
      // check if version is installed from the store
      if (AppUtils.IsAppStore()) {
        // The dispatcher and callback are not used on this path, so Store installs never raise the
        // update callback.
        GetAppStoreUpdates();
      }
      else {
        // The HTTP check blocks on network and disk, so it runs on a pool thread and reaches the
        // UI only through the dispatcher.
        ThreadPool.QueueUserWorkItem(b => CheckForUpdate(dispatcher, callback));
      }
    }

    /**
     * Call app store to check for updates
     */
    private static async void GetAppStoreUpdates() {
      // Nothing can await an async void method, so every failure must be caught and logged here
      // rather than reaching the caller.
      try {

        // If you are opting into beta versions, use GetAppAndOptionalStorePackageUpdates to get both app and package updates. 
        // If you are not, you can just use GetAppUpdates, which will always get the latest production version.
        var storeContext = StoreContext.GetDefault();
        ((IInitializeWithWindow)(object)storeContext).Initialize(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
        var updates = await storeContext.GetAppAndOptionalStorePackageUpdatesAsync();
        
        // An empty update list ends the method. Downloading happens only when the Store allows it
        // without prompting the user.
        if (updates.Count > 0) {
          if (storeContext.CanSilentlyDownloadStorePackageUpdates) {
            var downloadResult = await storeContext.TrySilentDownloadStorePackageUpdatesAsync(updates);

            if (downloadResult.OverallState == StorePackageUpdateState.Completed) {

              RegisterApplicationRestart("", RestartFlags.NONE);

              await storeContext.TrySilentDownloadAndInstallStorePackageUpdatesAsync(updates);
            }
          }
        }
      }
      catch (Exception e) {
        App.Logger.LogError(e);
      }
    }

    /// <summary>
    /// A COM interface found by its GUID. Casting the StoreContext to it lets a desktop process
    /// attach its main window handle before making Store calls.
    /// </summary>
    [ComImport, Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }

    /**
     * Call server to check for updates
     */
    private static void CheckForUpdate(Dispatcher dispatcher, Action callback) {
      var log = App.Logger;

      var appSettings = AppSettings.GetInstance();

      var now = AppUtils.GetTimeInSeconds();

      // A check runs only when more than the interval has passed. Otherwise the else branch still
      // raises the callback for an update already pending.
      if (now - appSettings.LastCheckUpdates > CHECK_INTERVAL_IN_SECONDS) {

        log.Log("Checking for updated version...");

        // The timestamp is saved before the request, so a failing check still waits the full
        // interval before the next try.
        appSettings.LastCheckUpdates = now;
        appSettings.Save();

        try {
          string response = null;

          using (var wc = new WebClient()) {
            wc.Headers.Add("User-Agent", AppConstants.GetUserAgent());
            // The check follows CALVOLIO_API_BASE when it is set, keeping its path.
            string apiBase = Environment.GetEnvironmentVariable("CALVOLIO_API_BASE");
            response = wc.DownloadString(string.IsNullOrEmpty(apiBase) ? VERSIONCHECK_URL : apiBase.TrimEnd('/') + new Uri(VERSIONCHECK_URL).AbsolutePath);
          }

          if (response != null) {
            
            log.Log("Check for update response: " + response);

            dynamic res = JsonConvert.DeserializeObject(response);

            // A response without a url field is treated as "no update", and no callback is raised,
            // even for an earlier pending update.
            if (res?.url != null) {
              var updateResult = new UpdateResult();

              updateResult.Title = res.title != null ? res.title : Properties.Resources.update_default_title;
              updateResult.Description = res.description != null ? res.description : Properties.Resources.update_default_description;
              updateResult.Url = res.url;
              updateResult.Version = "" + res.version;
              updateResult.Filename = GetFileName(updateResult.Url, updateResult.Version);
              // Missing fields fall back to defaults: title and description use resource strings,
              // and required becomes false.
              updateResult.Required = res.required != null ? res.required : false;
              updateResult.MD5 = res.md5;

              // Check that that the new version is newer then base version
              // and also if there is no agreed update yet 

              if (updateResult.Version != null &&
                  updateResult.Filename != null &&
                  updateResult.Url != null &&
                  IsVersionNewer(updateResult.Version)) {

                // Save pending update info for global check of pending updates
                if (appSettings.PendingUpdateVersion == null ||
                   IsVersionNewer(appSettings.PendingUpdateVersion, updateResult.Version) ||
                   !File.Exists(appSettings.PendingUpdatePath)
                  ) {

                  // Download the update
                  try {
                    // Reached only when nothing is pending, the server version beats the pending
                    // one, or the pending file is missing. Otherwise the earlier download is kept.
                    var localUpdatePath = StorageUtils.GetLocalUpdatePath(updateResult.Filename);

                    using (var wc = new WebClient()) {
                      wc.Headers.Add("User-Agent", AppConstants.GetUserAgent());
                      wc.DownloadFile(updateResult.Url, localUpdatePath);
                    }

                    // Make sure the downloaded file matches MD5 of the update
                    if (updateResult.MD5 != null && updateResult.MD5.Length > 0) {
                      var fileMd5 = StorageUtils.GetFileMD5(localUpdatePath);

                      // This is a plain string comparison, so the expected hash must match
                      // GetFileMD5's output character for character.
                      if (updateResult.MD5.CompareTo(fileMd5) != 0) {
                        SmugLog.GetLogger().LogError("MD5 of update doesn't match: " + fileMd5 + " expected: " + updateResult.MD5);
                        // Delete corrupted or incompatible file
                        File.Delete(localUpdatePath);

                        // Forget about this update (we don't care about failure here)
                        appSettings.PendingUpdatePath = null;
                        appSettings.PendingUpdateVersion = null;
                        appSettings.PendingUpdateMessage = null;
                        appSettings.PendingUpdateRequired = false;
                        appSettings.Save();
                        // Returning here skips the callback, so a failed verification shows
                        // nothing until a later check.
                        return;
                      }
                    }

                    // Remember the downloaded update
                    appSettings.PendingUpdatePath = localUpdatePath;
                    appSettings.PendingUpdateVersion = updateResult.Version;
                    appSettings.PendingUpdateMessage = updateResult.Description;
                    appSettings.PendingUpdateRequired = updateResult.Required;
                    appSettings.Save();
                  } catch (Exception e) {
                    // Download and save errors are logged and swallowed. An update recorded by an
                    // earlier run is still reported below.
                    SmugLog.GetLogger().LogError(e);
                  }
                }
              }

              // Call callback on GUI thread
              if (appSettings.PendingUpdateVersion != null) {
                // BeginInvoke queues the callback on the UI thread and returns without waiting for
                // it.
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
                  callback();
                }));
              }
            }
          }
        } catch (Exception ex) {

          bool shouldLog = true;

          // HTTP 401 and 404 responses are dropped silently. Every other failure is logged.
          if (ex is WebException) {
            var wEx = (WebException)ex;
            if (wEx.Response is HttpWebResponse) {
              var httpResp = (HttpWebResponse)wEx.Response;
              if (httpResp.StatusCode == HttpStatusCode.Unauthorized ||
                httpResp.StatusCode == HttpStatusCode.NotFound) {
                shouldLog = false;
              }
            }
          }

          if (shouldLog) {
            log.LogError(ex);
          }
        }
      }
      else if (appSettings.PendingUpdateVersion != null) {
        dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate {
          callback();
        }));
      }
    }

    private static string GetFileName(string url, string version) {
      try {
        Uri myUri = new Uri(url);

        // Segments leave out the query string. For "…/setup.exe?x=1" the result is "setup.exe".
        // For "…/download" with version "3.1", the fallback below gives "3.1.exe".
        var lastSegment = myUri.Segments[myUri.Segments.Length - 1];
        if (lastSegment?.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) == true) {
          return lastSegment;
        }
      } catch (Exception e) {
        // An unparsable URL also ends in the version-based fallback.
        SmugLog.GetLogger().LogError(e);
      }

      return version + ".exe";
    }

    private static string ConvertVersionToDateVersion(string version) {

      var split = version.Split('.');

      string headVersion = null;

      var i = 0;
      foreach (var part in split) {

        if (i < 3) {
          string paddedPart = part;

          if (paddedPart.Length == 1) {
            paddedPart = "0" + paddedPart;
          }

          if (headVersion == null) {
            headVersion = paddedPart;
          } else {
            headVersion += paddedPart;
          }
        }
        i++;
      }

      return headVersion;
    }

    public static bool IsVersionNewer(string version) {
      // Minors is build like yyyymmdd
      var assemblyName = new AssemblyName(Assembly.GetExecutingAssembly().FullName);

      // Only the assembly version is converted. The server version is compared exactly as it
      // arrives.
      return IsVersionNewer(ConvertVersionToDateVersion(assemblyName.Version.ToString()), version);
    }

    private static bool IsVersionNewer(string baseVersion, string newVersion) {
      // A null base yields a null comparison result, and null < 0 is false, so a missing base
      // version never counts as older.
      return baseVersion?.CompareTo(newVersion) < 0;
    }

    /// <summary>
    /// Mirrors the Win32 restart flags. NONE excludes none of the restart cases.
    /// </summary>
    [Flags]
    enum RestartFlags : int {
      NONE = 0,
      RESTART_NO_CRASH = 1,
      RESTART_NO_HANG = 2,
      RESTART_NO_PATCH = 4,
      RESTART_NO_REBOOT = 8
    }

    /// <summary>
    /// Holds the parsed server response. It is filled field by field in CheckForUpdate and never
    /// saved as a whole.
    /// </summary>
    public class UpdateResult {
      public string Title { get; set; }
      public string Description { get; set; }
      public string Url { get; set; }
      public string Version { get; set; }
      public string Filename { get; set; }
      public bool Required { get; set; }
      public string MD5 { get; set; }
    }
  }
}
