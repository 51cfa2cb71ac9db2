using Fenrivel.Logger;
using System;
using System.IO;
using System.Reflection;

namespace MemToolApp
{
    /// <summary>
    /// Name, version and the user's folders of the application, plus its logger. It is created
    /// before anything logs: the constructor makes the folders and points the Fenrivel logger at
    /// the user's log folder before the first Logger.Instance is taken.
    /// </summary>
    public sealed class AppInfo
    {
        private static volatile AppInfo _instance;
        private static object syncRoot = new Object();

        private AppInfo()
        {
            AssemblyName assembly = Assembly.GetExecutingAssembly().GetName();
            AppName = assembly.Name;
            AppVersion = assembly.Version;
            AppVersionStr = AppVersion.ToString(3);
            UserName = Environment.UserName;
            SystemName = Environment.MachineName;

            // Documents hold what the user opens and saves; the local application data folder holds
            // settings and logs; the common application data folder holds the recording backups.
            UserBaseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), AppName);
            string userAppDataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppName);
            UserSettingsFile = Path.Combine(userAppDataDir, "Settings.json");
            AppSettingsFile = Path.Combine(AppContext.BaseDirectory, "Settings.json");
            UserRecordingsDir = Path.Combine(UserBaseDir, "Recordings");
            UserReportsDir = Path.Combine(UserBaseDir, "Reports");
            UserExportsDir = Path.Combine(UserBaseDir, "Exports");
            UserImagesDir = Path.Combine(UserBaseDir, "Images");
            UserLogDir = Path.Combine(userAppDataDir, "Logs");
            AppRecordingsBackupDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AppName, "RecordingsBackup");

            foreach (string dir in new[] { userAppDataDir, UserRecordingsDir, UserReportsDir, UserExportsDir, UserImagesDir, UserLogDir })
            {
                Directory.CreateDirectory(dir);
            }

            // App.config places the battery database in |DataDirectory|.
            AppDomain.CurrentDomain.SetData("DataDirectory", userAppDataDir);

            Logger.DefaultLogDir = UserLogDir;
            Logger.DefaultBaseName = AppName;
            Log = Logger.Instance;
            Log.LogInfo(AppName + " V" + AppVersionStr + " started by " + UserName + " on " + SystemName);
        }

        public static AppInfo Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new AppInfo();
                        }
                    }
                }
                return _instance;
            }
        }

        public Logger Log { get; private set; }

        public string AppName { get; private set; }
        public Version AppVersion { get; private set; }
        public string AppVersionStr { get; private set; }
        public string UserName { get; private set; }
        public string SystemName { get; private set; }

        public string UserBaseDir { get; private set; }
        public string UserSettingsFile { get; private set; }
        public string AppSettingsFile { get; private set; }
        public string UserRecordingsDir { get; private set; }
        public string AppRecordingsBackupDir { get; private set; }
        public string UserLogDir { get; private set; }
        public string UserImagesDir { get; private set; }
        public string UserReportsDir { get; private set; }
        public string UserExportsDir { get; private set; }

        /// <summary>
        /// A new, unused file name in the temp folder with the given extension, e.g. ".png".
        /// </summary>
        public string GetTempFilePath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }
    }
}
