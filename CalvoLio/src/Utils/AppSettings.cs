using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;

namespace CalvoLio.Utils
{
    /// <summary>
    /// The user's settings: one instance, loaded from and saved to settings.json in the storage folder.
    /// </summary>
    public class AppSettings
    {
        private static readonly object _lock = new object();
        private static AppSettings _instance;
        private static readonly JsonSerializerSettings JSON = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        public string InstallId { get; set; } = Guid.NewGuid().ToString();
        public bool WelcomeWizard { get; set; } = true;
        public bool NotificationTrayTooltipShown { get; set; }
        public long LastCheckUpdates { get; set; }
        public string PendingUpdatePath { get; set; }
        public string PendingUpdateVersion { get; set; }
        public string PendingUpdateMessage { get; set; }
        public bool PendingUpdateRequired { get; set; }

        // A window X of -1 means no bounds have been saved.
        public double MainWindowX { get; set; } = -1;
        public double MainWindowY { get; set; } = -1;
        public double MainWindowWidth { get; set; } = -1;
        public double MainWindowHeight { get; set; } = -1;
        public double SettingsWindowX { get; set; } = -1;
        public double SettingsWindowY { get; set; } = -1;
        public double SettingsWindowWidth { get; set; } = -1;
        public double SettingsWindowHeight { get; set; } = -1;
        public double AutoUploadWindowX { get; set; } = -1;
        public double AutoUploadWindowY { get; set; } = -1;
        public double AutoUploadWindowWidth { get; set; } = -1;
        public double AutoUploadWindowHeight { get; set; } = -1;

        public string PickerSelection { get; set; } = "";
        public string Duplicates { get; set; } = "Skip";
        public int MaxUploadThreads { get; set; } = 3;
        public bool LimitUploadBandwidth { get; set; }
        public long UploadBandwidthLimit { get; set; }
        /// <summary>
        /// Without a bandwidth limit, an upload rests this fraction of the time every interval (ms).
        /// </summary>
        public double UploadThrottle { get; set; }
        public int UploadThottleInterval { get; set; } = 1000;
        public SmugUploadLimits UploadLimits { get; set; }
        public UserPermissions UserPermissions { get; set; }

        public string AutoUploadFolderUri { get; set; }
        public List<string> AutoUploadLocations { get; set; } = new List<string>();
        public List<string> AutoUploadRAWDisabledLocations { get; set; } = new List<string>();
        public List<string> FolderDepthErrorLocations { get; set; } = new List<string>();
        public bool LimitAutoUploadTime { get; set; }
        public int AutoUploadStartTimeHours { get; set; } = 22;
        public int AutoUploadStartTimeMinutes { get; set; }
        public int AutoUploadEndTimeHours { get; set; } = 6;
        public int AutoUploadEndTimeMinutes { get; set; }
        public bool ShowSkippedRAWsFromAutoUpload { get; set; } = true;
        public int SkippedRAWsFromAutoUpload { get; set; }

        private static string GetPath()
        {
            return Path.Combine(StorageUtils.GetLocalApplicationStoragePath(), "settings.json");
        }

        public static AppSettings GetInstance()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    try
                    {
                        if (File.Exists(GetPath()))
                        {
                            _instance = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(GetPath()), JSON);
                        }
                    }
                    catch (Exception e)
                    {
                        // An unreadable file starts over from the defaults.
                        SmugLog.GetLogger().LogError("Unable to read settings", e);
                    }
                    _instance = _instance ?? new AppSettings();
                }
                return _instance;
            }
        }

        public void Save()
        {
            lock (_lock)
            {
                File.WriteAllText(GetPath(), JsonConvert.SerializeObject(this, Formatting.Indented, JSON));
            }
        }
    }
}
