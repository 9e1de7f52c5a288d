using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using MetroLog.Targets;
using CalvoLio.Data;
using CalvoLio.Library.Utils;
using CalvoLio.Utils;
using CalvoLio.Windows;

namespace CalvoLio
{
    using Snowplow = CalvoLio.Utils.Snowplow;

    public partial class App : Application, ISingleInstanceApp
    {
        public enum LaunchTypes { Normal, SendTo }

        public static LaunchTypes LaunchType { get; private set; } = LaunchTypes.Normal;
        public static string LaunchId { get; } = Guid.NewGuid().ToString();
        public static string SessionId { get; } = Guid.NewGuid().ToString();

        // Built on first use, so code that only logs needs no WPF object to exist.
        static readonly Lazy<SmugLog> _logger = new Lazy<SmugLog>(() =>
            SmugLog.Initialize(new FileTarget(Path.Combine(StorageUtils.GetLocalApplicationStoragePath(), "Logs"))));
        public static SmugLog Logger => _logger.Value;

        // Per user, so two signed-in Windows users each run their own instance.
        static readonly string InstanceName = "CalvoLio.SingleInstance." + Environment.UserName;

        MainWindow _window;

        [STAThread]
        public static void Main(string[] args)
        {
            using (var mutex = new Mutex(true, InstanceName, out bool firstInstance))
            {
                if (!firstInstance)
                {
                    // A running instance takes the paths (an empty list just brings it up).
                    try
                    {
                        using (var pipe = new NamedPipeClientStream(".", InstanceName, PipeDirection.Out))
                        {
                            pipe.Connect(5000);
                            using (var writer = new StreamWriter(pipe))
                            {
                                foreach (var arg in args) writer.WriteLine(arg);
                            }
                        }
                    }
                    catch (TimeoutException)
                    {
                        // The running instance is not listening (still starting or closing).
                    }
                    return;
                }

                Logger.Log("Starting " + AppUtils.GetInstallType() + ", launch " + LaunchId);
                LaunchType = args.Length > 0 ? LaunchTypes.SendTo : LaunchTypes.Normal;
                var app = new App();
                app.InitializeComponent();
                app.Run();
                mutex.ReleaseMutex();
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Migrate before anything (the window, the queue, Snowplow's user context) reads the
            // database.
            using (var db = new DatabaseContext())
            {
                db.Database.Migrate();
            }
            Snowplow.AppStart(AppUtils.GetInstallType());
            // Once, before any API request is built: the library's logger and default parameters.
            CalvoLio.Library.Api.Java.Api.Initialize();

            _window = new MainWindow();
            MainWindow = _window;
            // Listening starts before the picker for this start's own files can hold the UI.
            new Thread(ListenForOtherInstances) { IsBackground = true }.Start();
            _window.Show();
            if (e.Args.Length > 0)
            {
                _window.UploadFiles(e.Args);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Snowplow.Shutdown();
            base.OnExit(e);
        }

        /// <summary>
        /// Each later start connects once and writes its paths one a line; they are handed to the
        /// UI thread.
        /// </summary>
        private void ListenForOtherInstances()
        {
            while (true)
            {
                try
                {
                    var args = new List<string>();
                    using (var pipe = new NamedPipeServerStream(InstanceName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (var reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null) args.Add(line);
                        }
                    }
                    Dispatcher.BeginInvoke(new Action(() => SignalExternalCommandLineArgs(args)));
                }
                catch (Exception e)
                {
                    Logger.LogError("Single instance pipe failed", e);
                    Thread.Sleep(1000);
                }
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (_window == null)
            {
                return false;
            }
            _window.OpenWindowInTaskbar();
            _window.Activate();
            if (args.Count > 0)
            {
                _window.UploadFiles(args.ToArray());
            }
            return true;
        }
    }
}
