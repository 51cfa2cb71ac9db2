/*
 * Keeps one lazily created, process-wide FinalReport and saves it, clears it, loads it from a file
 * or writes it back to where it came from. Each of these actions goes through the report's own
 * file methods. The save, open and update methods catch any exception, log it with the outcome,
 * and return false instead of throwing. The FinalReport object created in the constructor stays
 * the one exposed. A replacement report is handed to CopyFrom on that object, so the reference
 * callers hold is never swapped.
 */
using System;
using Fenrivel.Logger;
using MemToolApp.View;
using Fenrivel.Mvvm;

namespace MemToolApp.Model
{
    [Serializable()]
    public class FinalReportManager : ObservableProperties
    {
        #region Private Variables

        // singleton members
        private static volatile FinalReportManager _instance;
        /// <summary>
        /// Lock object that serializes first-time creation of the instance in Instance.
        /// </summary>
        private static object syncRoot = new Object();

        // members
        private AppInfo Info;
        private FinalReport _FinalReport;

        #endregion

        #region Constructor

        private FinalReportManager()
        {
            Info = AppInfo.Instance;

            _FinalReport = new FinalReport();
        }

        #endregion

        #region Public Properties

        public static FinalReportManager Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test stops a second thread that also passed the outer test from
                // building another instance.
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new FinalReportManager();
                        }
                    }
                }

                return _instance;
            }
        }

        public FinalReport FinalReport
        {
            get { return _FinalReport; }
            // Copies the given report into the existing object instead of replacing the field, so
            // references to FinalReport taken earlier still see the new content.
            private set { _FinalReport.CopyFrom(value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes with overwrite set, so an existing file at filepath is replaced. Returns false
        /// only if serialization throws.
        /// </summary>
        public bool SaveFinalReport(string filepath)
        {
            Info.Log.LogTrace("SaveFinalReport(): Enter");

            bool Success = true;

            try
            {
                FinalReport.SerializeToFile(filepath, true);
            }
            catch (Exception e)
            {
                Info.Log.LogEx(e, "Exception caught:");
                Success = false;
            }

            Info.Log.LogInfo("Success: " + Success);

            Info.Log.LogTrace("SaveFinalReport(): Exit");

            return Success;
        }

        public void NewFinalReport()
        {
            Info.Log.LogTrace("NewFinalReport(): Enter");

            // Goes through the private setter, so the current report object is reset by copying a
            // fresh FinalReport into it.
            FinalReport = new FinalReport();

            Info.Log.LogTrace("NewFinalReport(): Exit");
        }

        public bool OpenFinalReport(string filepath)
        {
            Info.Log.LogTrace("OpenFinalReport(): Enter");

            bool Success = true;

            try
            {
                FinalReport fileContent = FinalReport.DeserializeFromFile(filepath);
                // A null result from DeserializeFromFile leaves the current report as it was, yet
                // the method still returns true.
                if (fileContent != null)
                {
                    FinalReport = fileContent;
                }
            }
            catch (Exception e)
            {
                Info.Log.LogEx(e, "Exception caught:");
                Success = false;
            }

            Info.Log.LogInfo("Open Success: " + Success);

            Info.Log.LogTrace("OpenFinalReport(): Exit");

            return Success;
        }

        public bool UpdateSavedFinalReport()
        {
            Info.Log.LogTrace("UpdateSavedFinalReport(): Enter");

            bool Success = true;
            
            // Writes back to the report's SourceFilePath only when SaveEnabled is set. Otherwise
            // it returns false without touching any file.
            if (FinalReport.SaveEnabled)
            {
                try
                {
                    FinalReport.SerializeToFile(FinalReport.SourceFilePath, true);
                }
                catch (Exception e)
                {
                    Info.Log.LogEx(e, "Exception caught:");
                    Success = false;
                }
            }
            else
            {
                Success = false;
            }
            
            Info.Log.LogInfo("Update Success: " + Success);

            Info.Log.LogTrace("UpdateSavedFinalReport(): Exit");

            return Success;
        }

        #endregion
    }
}
