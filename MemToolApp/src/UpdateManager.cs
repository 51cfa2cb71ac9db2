/*
 * Checks a JSON index on an update server for a newer version of the application and reports what
 * it finds. CheckForUpdate runs the request on a worker task and, when the task completes, stores
 * the resulting UpdateStatus in the observable Status property. The task also replaces LatestInfo
 * with the downloaded data. Version comparisons choose between an available, ignored or up-to-date
 * result, while network errors and other failures get their own statuses. Dialogs are shown on the
 * UI thread only for an available update or for a check the user started.
 */
using Fenrivel.Logger;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using Fenrivel.Mvvm;

namespace MemToolApp
{
  public class UpdateManager : ObservableProperties
  {
    /// <summary>
    /// Name of text file updated on server to indicate latest version
    /// </summary>
    public const string INDEX_FILE_NAME = "MemToolAppLatestVersion.json";

    /// <summary>
    /// URL of index file.
    /// </summary>
    public const string INDEX_URL = "https://updates.example/software/" + INDEX_FILE_NAME;

    public const string DEFAULT_DOWNLOAD_URL = "https://updates.example/software-downloads.html";

    /// <summary>
    /// milliseconds to wait for index file 
    /// </summary>
    public const int INDEX_TIMEOUT = 5000;

    /// <summary>
    /// Current application version
    /// </summary>

    AppInfo Info = AppInfo.Instance;
    AppConfig Cfg = AppConfig.Instance;

    /// <summary>
    /// Latest version info
    /// </summary>
    private AppUpdateInfo _LatestInfo;

    private UpdateStatus _Status;


    public UpdateManager()
    {
      // LatestInfo starts out as the running version with the default download page and keeps
      // those values if the server can't be reached.
      LatestInfo = new AppUpdateInfo(Info.AppVersion); // set default values -- index link will override this if reachable
    }

    [JsonProperty]
    public AppUpdateInfo LatestInfo
    {
      get { return _LatestInfo; }
      set { SetValue(ref _LatestInfo, value); }
    }

    public UpdateStatus Status
    {
      get { return _Status; }
      set { SetValue(ref _Status, value); }
    }

    /// <summary>
    /// check if there is a new version available, if there is, prompt user to install via update dialog
    /// can be called on load of main window or via menu "Check for Update..."
    /// </summary>
    public async void CheckForUpdate(bool interactive = false, bool promptForAction = true)
    {
      Info.Log.LogTrace("UpdateManager.CheckForUpdate(" + interactive + "," + promptForAction + "), enabled=" + Cfg.AutoUpdateEnabled);
      // A call that is not interactive while auto-update is disabled does nothing and leaves
      // Status unchanged.
      if (interactive || Cfg.AutoUpdateEnabled)
      {
        // The blocking web request and the parsing run on a thread-pool task, and Status is
        // assigned only after that task completes.
        var statusTask = System.Threading.Tasks.Task<UpdateStatus>.Factory.StartNew(() =>
        {
          return UpdateStatusTask(interactive, promptForAction);
        });
        await statusTask;
        Status = statusTask.Result;
      }
    }

    private UpdateStatus UpdateStatusTask(bool interactive, bool promptForAction)
    {
      UpdateStatus status = UpdateStatus.Unknown;
      string msg = "";

      try
      {
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(INDEX_URL);
        // This timeout is in milliseconds and applies to GetResponse; when it expires a
        // WebException is raised and the result becomes Unreachable.
        req.Timeout = INDEX_TIMEOUT;

        JsonSerializer s = new JsonSerializer();
        s.Formatting = Formatting.Indented;

        using (Stream st = req.GetResponse().GetResponseStream())
        {
          using (StreamReader sr = new StreamReader(st))
          {
            using (JsonTextReader rdr = new JsonTextReader(sr))
            {
              LatestInfo = (AppUpdateInfo)s.Deserialize(rdr, typeof(AppUpdateInfo));
              // For example, server 2.1 against a running 2.0 counts as newer, while a running 2.1
              // or later gives NoUpdate.
              if (LatestInfo.LatestVersion > Info.AppVersion)
              {
                // An IgnoredUpdateVersion that Version can't parse throws here, and the general
                // catch turns the result into Error.
                Version ignoredVersion = new Version(Cfg.IgnoredUpdateVersion);
                // A check the user started reports an update even if it equals the ignored
                // version. Automatic checks report only versions above it, so ignoring 2.1 hides
                // 2.1 but not 2.2.
                if (interactive || LatestInfo.LatestVersion > ignoredVersion)
                {
                  Info.Log.LogInfo(
                    "UpdateManager.CheckForUpdate() Current version: " + Info.AppVersionStr + ", "
                    + "version " + LatestInfo.LatestVersion + " available");
                  status = UpdateStatus.UpdateAvailable;
                }
                else
                {
                  Info.Log.LogInfo(
                    "UpdateManager.CheckForUpdate() Current version: " + Info.AppVersionStr + ", "
                    + "version: " + LatestInfo.LatestVersion + " ignored");
                  status = UpdateStatus.UpdateIgnored;
                }
              }
              else
              {
                Info.Log.LogInfo("UpdateManager.CheckForUpdate() already at latest version: " + Info.AppVersionStr);
                status = UpdateStatus.NoUpdate;
                msg = string.Format(Resx.Main.Update_Dialog_UpToDate_Message, Info.AppVersionStr);
              }
            }
          }
        }
      }
      catch (WebException ex)
      {
        Info.Log.LogInfo("UpdateManager.CheckForUpdate() " + ex.Message);
        status = UpdateStatus.Unreachable;
        msg = string.Format(Resx.Main.Update_Dialog_NoServer_Message, ex.Message);
      }
      catch (Exception ex)
      {
        Info.Log.LogEx(ex, "UpdateManager.CheckForUpdate() Index file request unsuccessful");
        status = UpdateStatus.Error;
        msg = string.Format(Resx.Main.Update_Dialog_ServerError_Message, ex.Message);
      }

      // Automatic checks stay silent unless an update is available; interactive checks report
      // every outcome.
      if (interactive || status == UpdateStatus.UpdateAvailable)
      {
        // Turns literal backslash-n pairs in the resource text into real line breaks.
        msg = msg.Replace("\\n", "\n");
        // This method runs on a worker thread, so the dialogs are created through
        // MvvmUtils.Invoke, which blocks until the delegate returns.
        MvvmUtils.Invoke(() =>
        {
          switch (status)
          {
            case UpdateStatus.UpdateAvailable:
              View.UpdateDialog d = new View.UpdateDialog(LatestInfo, interactive);
              d.Show(null); // don't specify owner, as action may happen after MainWindow has closed
              break;

            case UpdateStatus.NoUpdate:
              View.CustomMessageBox messageBox = new View.CustomMessageBox(
                  msg, Resx.Main.Update_Dialog_UpToDate_Title, View.CustomMessageBoxType.INFO, View.CustomMessageBoxButtons.Ok);
              messageBox.Show(null);
              break;

            case UpdateStatus.Unreachable:
            case UpdateStatus.Error:
              View.CustomMessageBox messageBox2 = new View.CustomMessageBox(
                  msg, Resx.Main.Update_Dialog_NoServer_Title, View.CustomMessageBoxType.WARN, View.CustomMessageBoxButtons.Ok);
              messageBox2.Show(null);
              break;

            // An ignored update, like any status without a case of its own, shows no dialog.
            case UpdateStatus.UpdateIgnored:
            default:
              break;
          }
        });
      }
      return status;
    }

    public enum UpdateStatus { NoUpdate, UpdateAvailable, UpdateIgnored, Unreachable, Invalid, Error, Unknown };

    public class AppUpdateInfo
    {
      public Version LatestVersion { get; set; }
      public string DownloadURL { get; set; }

      public AppUpdateInfo(Version version = null, string url = null)
      {
        if (version == null)
          version = new Version(0, 0, 0, 0);
        if (string.IsNullOrEmpty(url))
          url = DEFAULT_DOWNLOAD_URL;

        LatestVersion = version;
        DownloadURL = url;
      }
    }
  }
}
