/*
 * Records app usage as Snowplow structured events. Each public static method fills an EventData
 * with a category, an action and an optional label, property and value, attaches context entities
 * built by Contexts, and hands the result to the lazily created singleton. The singleton owns one
 * library tracker and a Subject holding screen, timezone and language. The tracker is wired to a
 * LiteDB-backed persistent queue, an asynchronous emitter and an HTTPS collector endpoint.
 * AppClosed tracks and flushes on the calling thread; every other event is built and tracked on a
 * thread pool with one worker. Shutdown drains that pool before stopping the tracker and closing
 * storage, then clears the singleton so a later call builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Globalization;
using Snowplow.Tracker;
using Snowplow.Tracker.Emitters;
using Snowplow.Tracker.Endpoints;
using Snowplow.Tracker.Logging;
using Snowplow.Tracker.Models;
using Snowplow.Tracker.Models.Adapters;
using Snowplow.Tracker.Models.Contexts;
using Snowplow.Tracker.Models.Events;
using Snowplow.Tracker.Queues;
using Snowplow.Tracker.Storage;
using Amib.Threading;
using CalvoLio.Library.Data;
using CalvoLio.Library.Utils;
using static CalvoLio.Data.Authorization;

namespace CalvoLio.Utils
{
    /// <summary>
    /// Holds the tracker state in instance fields but exposes only static entry points. Every entry
    /// point goes through GetInstance, so the first tracked event, or Shutdown, constructs the
    /// tracker and opens its storage file.
    /// </summary>
    public class Snowplow
    {

        //-----------------
        //-- Singleton Call
        //-----------------

        // Snowplow Singleton Instance
        static Snowplow _instance = null;
        /// <summary>
        /// Static, so it outlives Dispose and is reused by any later instance. It is created with a
        /// 60000 ms idle timeout and at most one worker thread, so queued work items run one at a
        /// time, in queue order, off the caller's thread.
        /// </summary>
        static SmartThreadPool _eventThreadPool = new SmartThreadPool(60000, 1);

        // For registering events
        global::Snowplow.Tracker.Tracker _tracker = null;
		/// <summary>
		/// One Subject is reused for every event. UpdateSubject overwrites its user id just before
		/// each Track, so the id reflects login state when the event is processed, not when it was
		/// requested.
		/// </summary>
		Subject _subject = null;
		/// <summary>
		/// Backs the persistent event queue. It is disposed and nulled only in Dispose, after the
		/// tracker has stopped.
		/// </summary>
		LiteDBStorage _storage = null;
		int _eventCounter = 0;


        //-------------------
        //-- Core Functions
        //-------------------

		static Snowplow GetInstance()
		{
			// Lazy creation: the instance is built on first use, and built again after Dispose has
			// reset _instance to null.
			if (_instance == null)
			{
				_instance = new Snowplow();
			}

			return _instance;
		}

        /// <summary>
        /// Builds the whole pipeline once per instance, in order: storage file, subject, endpoint,
        /// queue, emitter, then the started tracker. Colour depth, resolution, timezone and culture
        /// are read only here and never refreshed; only the user id changes per event. The
        /// null-conditional reads pass null when the local timezone or current culture is absent.
        /// </summary>
        private Snowplow()
        {
            // Database
            _storage = new LiteDBStorage(Path.Combine(StorageUtils.GetLocalApplicationStoragePath(), "events.db"));

            // Subject
            _subject = new Subject()
                .SetPlatform(Platform.Pc)
                .SetColorDepth(Screen.PrimaryScreen.BitsPerPixel)
                .SetScreenResolution((int)SystemParameters.PrimaryScreenWidth, (int)SystemParameters.PrimaryScreenHeight)
                .SetTimezone(TimeZoneInfo.Local?.StandardName)
                .SetLang(CultureInfo.CurrentCulture?.Name);

            // The same null logger goes to the endpoint, the emitter and the tracker, so no logger
            // reaches the library components from this class. Exceptions caught in this class go
            // to SmugLog instead.
            ILogger logger = null;

            // Endpoint
            SnowplowHttpCollectorEndpoint endpoint = new SnowplowHttpCollectorEndpoint(
                "app-stats.example", HttpProtocol.HTTPS, 443, HttpMethod.POST,
                null, null, 40000, 40000, logger);

            // Queue
            PersistentBlockingQueue queue = new PersistentBlockingQueue(_storage, new PayloadToJsonString());

            // Emitter
            AsyncEmitter emitter = new AsyncEmitter(
                endpoint, queue, 100, 1000, null, null, logger);

            // Tracker
            _tracker = global::Snowplow.Tracker.Tracker.Instance;
			// Tracker.Instance is the library's shared tracker, so Start configures process-wide
			// state. After this, Track calls feed the persistent queue, which the emitter drains
			// in the background.
			_tracker.Start(emitter, _subject, null, null, "com.calvolio.windows.CalvoLio",
                           false, true, null, null,
                           null, logger);
		}

		// It's a pain to have to do this everywhere, but it's the only way to ensure the subject is set correctly before sending events
        void UpdateSubject()
        {
            // A null authorization sets the user id to null, so events processed while logged out
            // carry no user id. A login or logout between queuing and processing changes the id an
            // event goes out with.
            _subject.SetUserId(GetAuthorization()?.RefTag);
            _tracker.SetSubject(_subject);
        }

        /// <summary>
        /// Called on app exit. Because it goes through GetInstance, calling it before anything has
        /// been tracked first constructs the tracker and storage and then tears them down.
        /// </summary>
        public static void Shutdown()
        {
            // We will need to clean up the tracker as the app is shutting down
            GetInstance().Dispose();
        }

        /// <summary>
        /// Resetting _instance at the end lets a later static call build a fresh pipeline, while
        /// the static pool stays alive for it.
        /// </summary>
        public void Dispose()
        {
            // Events still queued are tracked first, then the tracker is disposed and cleaned up
            _eventThreadPool.WaitForIdle();
            _tracker.Stop();
            // Nulled so that work items queued after this point skip tracking through their
            // _tracker checks.
            _tracker = null;

            // Storage is released only after the tracker stops, because the persistent queue the
            // emitter reads from lives in it.
            _storage.Dispose();
            _storage = null;

            _instance = null;
        }

        /// <summary>
        /// Fire-and-forget path used by every event except AppClosed. The caller returns once the
        /// work item is queued; the subject update, event build and Track run later on the pool
        /// thread. If the tracker has already been torn down, the event is dropped without queuing.
        /// </summary>
        void TrackStructEvent(EventData data)
        {
            if (_tracker != null)
            {
                Amib.Threading.Action action = new Amib.Threading.Action(() =>
                {
                    // Everything inside the work item is wrapped, so an exception from the subject
                    // update, the builder or Track is logged and never escapes into the pool
                    // thread.
                    try
                    {
                        UpdateSubject();

                        // Checked again because Dispose can null the tracker after this item was
                        // queued.
                        if (_tracker != null)
                        {
                            // Maps EventData one-to-one onto the structured event fields.
                            // ContextList arrives with null contexts already filtered out by
                            // AddContext, and Value is 0 when the caller never set it.
                            IEvent streamEvent = new Structured()
                                .SetCategory(data.Category)
                                .SetAction(data.Action)
                                .SetLabel(data.Label)
                                .SetProperty(data.Property)
                                .SetValue(data.Value)
                                .SetCustomContext(data.ContextList)
                                .Build();

                            _tracker.Track(streamEvent);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure stops only this event; later work items in the pool still run.
                        SmugLog.GetLogger().LogError(e);
                    }
                });

                _eventThreadPool.QueueWorkItem(action);
            }
        }

        /// <summary>
        /// Synchronous variant used only by AppClosed. It builds, tracks and flushes on the
        /// caller's thread, so the close event reaches the tracker before the method returns
        /// instead of waiting behind pool items. It does not wait for work items queued earlier.
        /// </summary>
        void TrackImmediateStructEvent(EventData data)
        {
            if (_tracker != null)
            {
                try
                {
                    UpdateSubject();

                    if (_tracker != null)
                    {
                        IEvent streamEvent = new Structured()
                            .SetCategory(data.Category)
                            .SetAction(data.Action)
                            .SetLabel(data.Label)
                            .SetProperty(data.Property)
                            .SetValue(data.Value)
                            .SetCustomContext(data.ContextList)
                            .Build();

                        _tracker.Track(streamEvent);
                        // Flush asks the emitter to send the queued payloads now rather than on
                        // its next cycle, which is what suits this path to app exit.
                        _tracker.Flush();
                    }
                }
                catch (Exception e)
                {
                    // Errors are logged and swallowed, so a tracking failure cannot interrupt app
                    // closing.
                    SmugLog.GetLogger().LogError(e);
                }
            }
        }

        /// <summary>
        /// Plain carrier for one structured event between a static entry point and the track
        /// methods. Label and Property stay null unless set, and Value is a double, so the int
        /// counts callers pass are widened on assignment.
        /// </summary>
        class EventData
        {
            public string Category { get; set; }
            public string Action { get; set; }
            public string Label { get; set; }
            public string Property { get; set; }
            public double Value { get; set; }

            /// <summary>
            /// Public mutable list that the event builders read directly; within this class it is
            /// filled only through AddContext.
            /// </summary>
            public List<IContext> ContextList = new List<IContext>();
            /// <summary>
            /// Returns this so calls chain after the object initializer. Every Contexts builder
            /// returns null on failure, and nulls are skipped here, so an event missing one context
            /// is still tracked with the rest.
            /// </summary>
            public EventData AddContext(IContext context)
            {
                if (context != null)
                {
                    ContextList.Add(context);
                }
                return this;
            }
        }

        //-------------------
        //-- Constants
        //-------------------

        public static class InstallType
        {
            /// <summary>
            /// Values meant for the installType argument, which AppStart and Login send as the
            /// event Property.
            /// </summary>
            public const string CALVOLIO = "CalvoLio";
            public const string APPSTORE = "App Store";
        }

        /// <summary>
        /// Private category names. Several equal an Actions value (App Close, Login, Logout, Screen
        /// View, Auto Upload), so an event is identified by category, action and sometimes label
        /// together.
        /// </summary>
        static class Categories
        {
            public const string APP_OPEN = "App Open";
            public const string APP_CLOSE = "App Close";
            public const string APP_UPDATE = "App Update";
            public const string AUTO_UPLOAD = "Auto Upload";
            public const string LOGIN = "Login";
            public const string LOGOUT = "Logout";
            public const string SCREEN_VIEW = "Screen View";
            public const string SETTINGS = "Settings";
            public const string UPLOAD = "Upload";
        };

        /// <summary>
        /// Private action names. Some are reused under different categories, such as BUTTON_CLICK
        /// for both update choices and SCREEN_VIEW under both Screen View and Settings, so the
        /// label often carries the distinguishing value.
        /// </summary>
        static class Actions
        {
            public const string APP_CLOSE = "App Close";
            public const string BUTTON_CLICK = "Button Click";
            public const string LAUNCH = "Launch";
            public const string LOGIN = "Login";
            public const string LOGIN_ERROR = "Login Error";
            public const string LOGOUT = "Logout";

            public const string QUEUE_UPLOAD = "Added to Queue";
            public const string UPLOAD_ERROR = "Upload Error";
            public const string UPLOAD_RETRY_END = "Upload Retry End";
            public const string UPLOAD_COMPLETE = "Upload Complete";
            public const string UPLOAD_CLEAR = "Clear Upload Log";

            /// <summary>
            /// The three duplicate actions are raised by UploadDuplicateDetected,
            /// UploadForceDuplicateUpload and UploadAllDuplicates respectively.
            /// </summary>
            public const string UPLOAD_DUPLICATE_DETECTED = "Duplicate Detected";
            public const string UPLOAD_DUPLICATE_UPLOAD = "Upload Duplicate";
            public const string UPLOAD_DUPLICATE_UPLOAD_ALL = "Upload All Duplicates";

            public const string START_NEW_GALLERY = "Start New Gallery";
            public const string CREATE_NEW_GALLERY = "Create New Gallery";
            public const string CREATE_NEW_GALLERY_ERROR = "Create New Gallery Error";
            public const string START_NEW_FOLDER = "Start New Folder";
            public const string CREATE_NEW_FOLDER = "Create New Folder";
            public const string CREATE_NEW_FOLDER_ERROR = "Create New Folder Error";
            public const string SELECT_GALLERY = "Select Gallery";
            public const string CLOSE = "Close";
            public const string CANCEL = "Cancel";

            public const string EMAIL_US = "Email Us";
            public const string HELP = "Help";
            public const string PAUSE = "Pause";
            public const string RESUME = "Resume";
            public const string VIEW_GALLERY = "Expand View";
            public const string VIEW_HOMEPAGE = "View Homepage";

            public const string SCREEN_VIEW = "Screen View";

            public const string OPEN_FROM_TRAY = "Open From Tray";
            public const string MINIMIZE_TO_TRAY = "Minimize To Tray";

            public const string AUTO_UPLOAD = "Auto Upload";
            public const string ADD_LOCATION = "Add Auto-Upload Location";
            public const string ADD_TO_EXISTING = "Add To Existing Auto-Upload Location";
            public const string ADD_CHILD = "Add Child Auto-Upload Location";
            public const string ADD_PARENT = "Add Parent Auto-Upload Location";
            public const string REMOVE_LOCATION = "Remove Auto-Upload Location";

            /// <summary>
            /// All three are sent under the Auto Upload category; only the two overflow actions
            /// carry a count as Value.
            /// </summary>
            public const string FOLDER_DEPTH_LIMIT = "Folder Depth Limit";
            public const string GALLERY_OVERFLOW = "Gallery Overflow";
            public const string FOLDER_OVERFLOW = "Folder Overflow";
        }

        /// <summary>
        /// Public strings for callers to pass into the string parameters below. No method here
        /// checks that a passed string is one of these, so any text is sent as given.
        /// </summary>
        public static class CreateNewLocation
        {
            public const string HOME = "Home";
            public const string FOLDER = "Folder";
        }

        public static class StartNewLocation
        {
            public const string ROOT = "Root";
            public const string FOLDER = "Folder";
        }

        /// <summary>
        /// LoginError sends its error string unchanged as the label, so a value from here reaches
        /// the collector verbatim.
        /// </summary>
        public static class LoginErrors
        {
            public const string INVALID_EMAIL = "Invalid Email";
            public const string INVALID_PASSWORD = "Invalid Password";
            public const string INVALID_LOGIN = "Invalid Login";
            public const string INVALID_OTP = "Invalid OTP";
        }

        /// <summary>
        /// UploadRetryEnd sends its type argument unchanged as the label.
        /// </summary>
        public static class UploadRetryResult
        {
            public const string SUCCEED = "Succeed";
            public const string MAX_OUT = "Max Out";
            public const string CANCEL = "Cancel";
        }

        /// <summary>
        /// Screen names end up in the screen context entity. GetScreenContext accepts any string,
        /// and UploadsCleared and ScreenView pass through whatever the caller gives.
        /// </summary>
        public static class Screens
        {
            public const string LOGIN = "Login";
            public const string UPLOAD_QUEUE = "Upload Queue";
            public const string UPLOAD_QUEUE_GALLERY = "Upload Queue Gallery";
            public const string GALLERY_PICKER = "Gallery Picker";
            public const string ABOUT = "About";
            public const string UPDATE = "Update Notification";
            public const string WELCOME = "Welcome";
            public const string SETTINGS = "Settings";
        }

        /// <summary>
        /// QueueUpload sends its type as both label and property.
        /// </summary>
        public static class UploadType
        {
            public const string BROWSE_FILES = "Browse Files";
            public const string DRAG_DROP = "Uploader Drag And Drop";
            public const string SEND_TO = "Send To";
            public const string AUTO_UPLOAD = "Auto-Upload";
        }

        public static class FileType
        {
            public const string IMAGE = "Image";
            public const string VIDEO = "Video";
            public const string VAULT = "Vault";
            public const string RAW = "RAW";
            public const string Sidecar = "Sidecar";
        }

        /// <summary>
        /// Also used internally: GetNodeContext picks GALLERY for albums and FOLDER for any other
        /// node.
        /// </summary>
        public static class NodeType
        {
            public const string FOLDER = "Folder";
            public const string GALLERY = "Gallery";
        }

        public static class CreateNewSource
        {
            public const string USER = "Manual";
            public const string AUTO_UPLOAD = "Auto-Upload";
        }

        /// <summary>
        /// AddToExistingLocation sends its answer as the label.
        /// </summary>
        public static class AddToExistingAnswer
        {
            public const string YES = "Yes";
            public const string NO = "No";
        }

        /// <summary>
        /// SelectGallery sends its type as the label.
        /// </summary>
        public static class SelectGalleryType
        {
            public const string NO_GALLERIES_IN_PROGRESS = "Asynchronous Single Gallery Upload";
            public const string SINGLE_GALLERY_IN_PROGRESS = "Simultaneous Single Gallery Upload";
            public const string MULTIPLE_GALLERIES_IN_PROGRESS = "Simultaneous Multi Gallery Upload";
        }

        /// <summary>
        /// CancelUploads sends one of these as the label, with the cancelled count as Value.
        /// </summary>
        public static class CancelType
        {
            public const string CANCEL_ALL = "Cancel All";
            public const string CANCEL_INDIVIDUAL = "Cancel Individual";
        }

        ///---------------------
        /// CONTEXT DEFINITIONS
        /// --------------------

        static class Contexts
        {
            /// <summary>
            /// Iglu schema URIs that tell the collector pipeline which self-describing JSON schema
            /// each context dictionary belongs to. The keys built below must fit the referenced
            /// schema version, so changing a key means checking the schema too.
            /// </summary>
            private const string SCHEMA_USER = "iglu:com.calvolio/user/jsonschema/1-0-1";
            private const string SCHEMA_NODE = "iglu:com.calvolio/node/jsonschema/1-0-2";
            private const string SCHEMA_APP = "iglu:com.calvolio/app/jsonschema/1-0-0";
            private const string SCHEMA_SCREEN = "iglu:com.calvolio/screen/jsonschema/1-0-0";
            private const string SCHEMA_COLLECTION = "iglu:com.calvolio/collection/jsonschema/1-0-0";
            private const string SCHEMA_IMAGE = "iglu:com.calvolio/image/jsonschema/1-0-1";
            private const string SCHEMA_DEVICE = "iglu:com.calvolio/device/jsonschema/1-0-0";

            /// <summary>
            /// Values for action_source in the user context. Passing one to GetUserContext
            /// overrides the value it would otherwise derive from login state.
            /// </summary>
            public const string ACTION_SOURCE_USER = "User";
            public const string ACTION_SOURCE_SYSTEM = "System";

            /// <summary>
            /// Describes the launch. A Normal launch maps to App and any other launch type to Send
            /// To; launch, session and install identifiers are added alongside. Any exception is
            /// logged and yields null, which AddContext drops.
            /// </summary>
            public static IContext GetAppContext()
            {
                try
                {
                    GetAuthorization();

                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("launch_type", App.LaunchType == App.LaunchTypes.Normal ? "App" : "Send To");
                    context.Add("launch_id", App.LaunchId);
                    context.Add("session_id", App.SessionId);
                    context.Add("install_id", AppSettings.GetInstance().InstallId);

                    return new GenericContext()
                        .SetSchema(SCHEMA_APP)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }

            /// <summary>
            /// Shortcut with no override, so action_source follows login state.
            /// </summary>
            public static IContext GetUserContext() { return GetUserContext(null); }
            /// <summary>
            /// action_source resolves in order: the override if non-null, else System when
            /// GetAuthorization returns null, else User. is_logged_in mirrors the same null check.
            /// identity_id is added only when permissions exist and carry a non-empty id; otherwise
            /// the key is absent.
            /// </summary>
            public static IContext GetUserContext(string actionOverride)
            {
                try
                {
                    var authorization = GetAuthorization();
                    Dictionary<string, object> context = new Dictionary<string, object>();

                    context.Add("action_source", actionOverride ?? (authorization == null ? ACTION_SOURCE_SYSTEM : ACTION_SOURCE_USER));
                    context.Add("is_logged_in", authorization != null);
                    context.Add("api_key", "YOUR_API_KEY");
                    context.Add("is_participant_account", false);
                    context.Add("is_owner", true);
                    context.Add("is_trial_account", false);

                    UserPermissions p = AppSettings.GetInstance().UserPermissions;
                    if (p is object && !string.IsNullOrEmpty(p.IdentityId))
                    {
                        context.Add("identity_id", p.IdentityId);
                    }

                    return new GenericContext()
                        .SetSchema(SCHEMA_USER)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }

            /// <summary>
            /// Wraps a single screen name, which is not validated.
            /// </summary>
            public static IContext GetScreenContext(string screen)
            {
                try
                {
                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("screen_name", screen);

                    return new GenericContext()
                        .SetSchema(SCHEMA_SCREEN)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }

            /// <summary>
            /// Counts are taken as given, and selected_items is their sum. For example, 3 images
            /// and 2 videos give total_images 3, total_videos 2 and selected_items 5, while
            /// total_items stays 0.
            /// </summary>
            public static IContext GetCollectionContext(int images, int videos)
            {
                try
                {
                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("total_items", 0); // Not used in the application yet
                    context.Add("total_images", images);
                    context.Add("total_videos", videos);
                    context.Add("selected_items", images + videos);

                    return new GenericContext()
                        .SetSchema(SCHEMA_COLLECTION)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }

            /// <summary>
            /// Carries the uploaded image's key and URI as given; image_size_uri is always added
            /// with a fixed value.
            /// </summary>
            public static IContext GetImageContext(string imageKey, string imageUri)
            {
                try
                {
                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("image_key", imageKey);
                    context.Add("image_uri", imageUri);
                    context.Add("image_size_uri", "");

                    return new GenericContext()
                        .SetSchema(SCHEMA_IMAGE)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }

            /// <summary>
            /// Returns null for a null node, so callers can pass optional nodes straight through
            /// AddContext. An album is reported as a Gallery with its SecurityType; any other node
            /// is cast to SmugFolder. A node that is neither makes the cast throw, and the catch
            /// logs it and returns null. A null NodeId or Uri is replaced, so both keys are always
            /// present.
            /// </summary>
            public static IContext GetNodeContext(SmugNode node)
            {
                try
                {
                    if (node == null)
                        return null;

                    Dictionary<string, object> context = new Dictionary<string, object>();
                    context.Add("node_type", node is SmugAlbum ? NodeType.GALLERY : NodeType.FOLDER);
                    context.Add("node_id", node.NodeId == null ? "" : node.NodeId);
                    context.Add("node_uri", node.Uri == null ? "" : node.Uri);
                    context.Add("visibility", node.Privacy );
                    context.Add("access", (node is SmugAlbum ? ((SmugAlbum)node).SecurityType : ((SmugFolder)node).SecurityType));

                    return new GenericContext()
                        .SetSchema(SCHEMA_NODE)
                        .AddDict(context)
                        .Build();
                }
                catch (Exception e)
                {
                    SmugLog.GetLogger().LogError(e);
                    return null;
                }
            }
        }




        //------------------
        //-- Static Methods
        //------------------

        public static void AppStart(string installType)
        {
            // Launch event: category App Open, action Launch, install type as property. Contexts
            // are built here on the caller's thread, so they capture launch, session and login
            // state at call time. The subject's user id is read later, on the pool thread.
            EventData data = new EventData()
            {
                Category = Categories.APP_OPEN,
                Action = Actions.LAUNCH,
                Property = installType
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Uses the same three contexts as the other lifecycle events. It goes through
        /// TrackImmediateStructEvent, so tracking and flushing finish before this method returns.
        /// </summary>
        public static void AppClosed()
        {
            // We need to force this one to be sent immediately, since the app is closing
            EventData data = new EventData()
            {
                Category = Categories.APP_CLOSE,
                Action = Actions.APP_CLOSE,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackImmediateStructEvent(data);
        }

        /// <summary>
        /// Restoring from the tray shares the App Open category with AppStart; its Open From Tray
        /// action tells them apart.
        /// </summary>
        public static void AppOpen()
        {
            EventData data = new EventData()
            {
                Category = Categories.APP_OPEN,
                Action = Actions.OPEN_FROM_TRAY
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Minimizing shares the App Close category with AppClosed and is told apart by the
        /// Minimize To Tray action. Unlike AppClosed, it goes through the queued path.
        /// </summary>
        public static void AppMinimized()
        {
            EventData data = new EventData()
            {
                Category = Categories.APP_CLOSE,
                Action = Actions.MINIMIZE_TO_TRAY
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Sends the user argument as the label and the install type as the property. The user
        /// context is built at call time, so it reads as logged in only if authorization is already
        /// stored when this is called.
        /// </summary>
        public static void Login(string user, string installType)
        {
            EventData data = new EventData()
            {
                Category = Categories.LOGIN,
                Action = Actions.LOGIN,
                Label = user,
                Property = installType
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.LOGIN));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Forces action_source to System, so the error is never attributed to the user, even when
        /// an authorization is present.
        /// </summary>
        public static void LoginError(string error)
        {
            EventData data = new EventData()
            {
                Category = Categories.LOGIN,
                Action = Actions.LOGIN_ERROR,
                Label = error,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM))
            .AddContext(Contexts.GetScreenContext(Screens.LOGIN));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// The user context is built now. Calling this before authorization is cleared records a
        /// logged-in event with a User source; calling it after records System.
        /// </summary>
        public static void Logout()
        {
            EventData data = new EventData()
            {
                Category = Categories.LOGOUT,
                Action = Actions.LOGOUT
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// type goes into both label and property, and Value is the item total. For example, 4
        /// images and 1 video give Value 5, matching selected_items in the collection context.
        /// </summary>
        public static void QueueUpload(string type, int images, int videos)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.QUEUE_UPLOAD,
                Label = type,
                Property = type,
                Value = images + videos
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER))
            .AddContext(Contexts.GetCollectionContext(images, videos));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// System-sourced, with only app and user contexts and no screen context.
        /// </summary>
        public static void UploadRetryEnd(string type)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_RETRY_END,
                Label = type,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Property is always the literal response, and the error text travels as the label.
        /// System-sourced, with no screen context.
        /// </summary>
        public static void UploadError(string error)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_ERROR,
                Label = error,
                Property = "response"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Attaches an image context for the uploaded item; the file type goes into the label and
        /// the extension into the property.
        /// </summary>
        public static void UploadComplete(string imageKey, string imageUri, string fileType, string fileExtension)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_COMPLETE,
                Label = fileType,
                Property = fileExtension
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM))
            .AddContext(Contexts.GetImageContext(imageKey, imageUri));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Only app and user contexts, sourced as System, so nothing identifies which file or
        /// gallery held the duplicate.
        /// </summary>
        public static void UploadDuplicateDetected()
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_DUPLICATE_DETECTED
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Forces action_source to User and tags the Upload Queue Gallery screen.
        /// </summary>
        public static void UploadForceDuplicateUpload()
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_DUPLICATE_UPLOAD
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_USER))
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE_GALLERY));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// count becomes Value. With a node, the node context is added before the gallery queue
        /// screen; without one, only the plain queue screen is added. The screen context therefore
        /// shows whether a gallery was in view.
        /// </summary>
        public static void UploadAllDuplicates(int count, SmugNode node = null)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_DUPLICATE_UPLOAD_ALL,
                Value = count
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_USER));

            if (node != null)
            {
                data.AddContext(Contexts.GetNodeContext(node))
                    .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE_GALLERY));
            }
            else
            {
                data.AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));
            }

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// The screen name comes from the caller, so the event is tagged with whichever screen the
        /// clear happened on.
        /// </summary>
        public static void UploadsCleared(string screen)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.UPLOAD_CLEAR,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(screen));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// parent is sent as the label. The folder variant uses the same Gallery Picker screen
        /// context, and the action tells them apart.
        /// </summary>
        public static void NewGalleryStart(string parent)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.START_NEW_GALLERY,
                Label = parent,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// type and location become label and property, and number becomes Value, defaulting to 0.
        /// A null node adds no node context, because GetNodeContext returns null.
        /// </summary>
        public static void NewGalleryCreated(SmugNode node, string type, string location, int number = 0)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CREATE_NEW_GALLERY,
                Label = type,
                Property = location,
                Value = number
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER))
            .AddContext(Contexts.GetNodeContext(node));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// As in UploadError, the error text is the label and the property is the literal response.
        /// The node context is attached only when a node is given.
        /// </summary>
        public static void NewGalleryError(string error, SmugNode node = null)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CREATE_NEW_GALLERY_ERROR,
                Label = error,
                Property = "response"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM))
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER));

            if (node != null)
            {
                data.AddContext(Contexts.GetNodeContext(node));
            }

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Folder counterpart of NewGalleryStart, with the Start New Folder action.
        /// </summary>
        public static void NewFolderStart(string parent)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.START_NEW_FOLDER,
                Label = parent,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Mirrors NewGalleryCreated with the Create New Folder action. The node context reports
        /// Gallery or Folder from the node's runtime type, not from this action.
        /// </summary>
        public static void NewFolderCreated(SmugNode node, string type, string location, int number = 0)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CREATE_NEW_FOLDER,
                Label = type,
                Property = location,
                Value = number
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER))
            .AddContext(Contexts.GetNodeContext(node));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Mirrors NewGalleryError with the Create New Folder Error action.
        /// </summary>
        public static void NewFolderError(string error, SmugNode node = null)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CREATE_NEW_FOLDER_ERROR,
                Label = error,
                Property = "response"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext(Contexts.ACTION_SOURCE_SYSTEM))
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER));

            if (node != null)
            {
                data.AddContext(Contexts.GetNodeContext(node));
            }

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// type is the label. The album is reported through the node context, so a null album just
        /// leaves that context out.
        /// </summary>
        public static void SelectGallery(string type, SmugAlbum album)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.SELECT_GALLERY,
                Label = type,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE))
            .AddContext(Contexts.GetNodeContext(album));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Sent with the Expand View action string; the album's node context identifies which
        /// gallery was opened.
        /// </summary>
        public static void ViewGalleryHtml(SmugAlbum album)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.VIEW_GALLERY,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE_GALLERY))
            .AddContext(Contexts.GetNodeContext(album));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Pause and resume are separate actions under the Upload category, each tagged with the
        /// queue screen.
        /// </summary>
        public static void PauseAll()
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.PAUSE,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        public static void ResumeAll()
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.RESUME,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// The screen context depends on node. A null node gives Upload Queue and no node context;
        /// otherwise the event gets Upload Queue Gallery plus the album's node context. count is
        /// sent as Value, so 7 cancelled items give Value 7.
        /// </summary>
        public static void CancelUploads(/** CancelType **/ string type, int count, SmugAlbum node)
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CANCEL,
                Label = type,
                Value = count
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(node == null ? Screens.UPLOAD_QUEUE : Screens.UPLOAD_QUEUE_GALLERY));

            if (node != null)
            {
                data.AddContext(Contexts.GetNodeContext(node));
            }

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Closing the picker is the Close action under Upload, tagged with the Gallery Picker
        /// screen.
        /// </summary>
        public static void UploadPickerClosed()
        {
            EventData data = new EventData()
            {
                Category = Categories.UPLOAD,
                Action = Actions.CLOSE
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.GALLERY_PICKER));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Settings category, but tagged with the Upload Queue screen rather than Settings.
        /// </summary>
        public static void ViewHomepage()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.VIEW_HOMEPAGE,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Tagged with the About screen, unlike the other Settings-category link events here.
        /// </summary>
        public static void EmailUs()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.EMAIL_US,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.ABOUT));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Uses the Upload Queue screen context, like ViewHomepage.
        /// </summary>
        public static void Help()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.HELP,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Generic screen view: the caller names the screen, and an optional node adds a node
        /// context. A node that GetNodeContext cannot describe is dropped silently.
        /// </summary>
        public static void ScreenView(string screen, SmugNode node = null)
        {
            EventData data = new EventData()
            {
                Category = Categories.SCREEN_VIEW,
                Action = Actions.SCREEN_VIEW,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(screen));

            if (node != null)
            {
                data.AddContext(Contexts.GetNodeContext(node));
            }

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// UpdateNow and UpdateLater share category and action and differ only in the label.
        /// </summary>
        public static void UpdateNow()
        {
            EventData data = new EventData()
            {
                Category = Categories.APP_UPDATE,
                Action = Actions.BUTTON_CLICK,
                Label = "Update"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        public static void UpdateLater()
        {
            EventData data = new EventData()
            {
                Category = Categories.APP_UPDATE,
                Action = Actions.BUTTON_CLICK,
                Label = "Later"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Opening settings is sent as a Screen View action under the Settings category with the
        /// label Settings. Its screen context still says Upload Queue.
        /// </summary>
        public static void Settings()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.SCREEN_VIEW,
                Label = "Settings"
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Auto-upload location changes are Settings-category events tagged with the Settings
        /// screen; no path or count is sent.
        /// </summary>
        public static void AddAutoUploadLocation()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.ADD_LOCATION,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.SETTINGS));

            GetInstance().TrackStructEvent(data);
        }

        public static void RemoveAutoUploadLocation()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.REMOVE_LOCATION,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.SETTINGS));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// answer is sent as the label.
        /// </summary>
        public static void AddToExistingLocation(/** AddToExistingAnswer **/ string answer)
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.ADD_TO_EXISTING,
                Label = answer
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.SETTINGS));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Adding a child and adding a parent location differ only by action.
        /// </summary>
        public static void AddChildLocation()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.ADD_CHILD,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.SETTINGS));

            GetInstance().TrackStructEvent(data);
        }

        public static void AddParentLocation()
        {
            EventData data = new EventData()
            {
                Category = Categories.SETTINGS,
                Action = Actions.ADD_PARENT,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.SETTINGS));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Auto Upload category, with no label or value.
        /// </summary>
        public static void FolderDepthLimitHit()
        {
            EventData data = new EventData()
            {
                Category = Categories.AUTO_UPLOAD,
                Action = Actions.FOLDER_DEPTH_LIMIT,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// overflowNumber becomes Value, so overflowNumber 2 sends Value 2.
        /// </summary>
        public static void GalleryOverflow(int overflowNumber)
        {
            EventData data = new EventData()
            {
                Category = Categories.AUTO_UPLOAD,
                Action = Actions.GALLERY_OVERFLOW,
                Value = overflowNumber,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }

        /// <summary>
        /// Folder counterpart of GalleryOverflow, with the Folder Overflow action.
        /// </summary>
        public static void FolderOverflow(int overflowNumber)
        {
            EventData data = new EventData()
            {
                Category = Categories.AUTO_UPLOAD,
                Action = Actions.FOLDER_OVERFLOW,
                Value = overflowNumber,
            }
            .AddContext(Contexts.GetAppContext())
            .AddContext(Contexts.GetUserContext())
            .AddContext(Contexts.GetScreenContext(Screens.UPLOAD_QUEUE));

            GetInstance().TrackStructEvent(data);
        }
    }
}
