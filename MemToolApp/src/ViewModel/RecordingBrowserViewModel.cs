/*
 * Builds the sortable list of recordings shown in the browser window and turns the user's choice
 * into a loaded Recording. The list merges the recent recordings from the app configuration with
 * the recordings reported by the file-system repository. It is rebuilt on the UI thread when the
 * repository raises its change event and whenever a column is sorted. ShowBrowserDialog runs the
 * modal window with this object as its data and then resolves either the selected list entry or a
 * typed path, reusing a recording the recording manager already holds when the paths match. Each
 * recording read from disk is added to the recent recordings, which feeds the next list build.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Fenrivel.Mvvm;
using MemToolApp.Model;
using MemToolApp.View;
using Lorvarix.MemoryToolLib;
using Lorvarix.RepositoryLib;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace MemToolApp.ViewModel
{
	/// <summary>
	/// Provides recording selection functionality to both the Main Window and
	/// Recording Browser window.
	/// </summary>
	public class RecordingBrowserViewModel : ObservableProperties
	{
		private AppInfo Info = AppInfo.Instance;
		private IMemoryToolRepository _repository;
		private RecordingManager _recordingMgr;
		/// <summary>
		/// Sort direction is remembered per field, so switching to another column and back keeps
		/// the last direction chosen for each.
		/// </summary>
		private Dictionary<SortField, bool> _sortDescending;
		private Dictionary<int, SortField> _sortFieldByColumn;
		private SortField _sortField;

		private IEnumerable<RecordingBrowserData> _filteredRecordings;
		private RecordingBrowserData _selectedRecordingMetaData;
		/// <summary>
		/// Starts at -1 so the first column click never toggles the direction.
		/// </summary>
		private int _previousColumnIndex = -1;

		public RecordingBrowserViewModel(AppInfo appInfo)
		{
			if (appInfo == null)
			{
				throw new ArgumentNullException("AppInfo");
			}

			_repository = FileSystemRepository.Instance;
			_repository.RecordingsChangedEvent += Repository_RecordingsChangedEvent;
			_recordingMgr = RecordingManager.Instance;

			_sortDescending = new Dictionary<SortField, bool>();
			// Last access and sample count start descending so the newest and largest recordings
			// appear first; name and description start ascending.
			foreach (SortField field in Enum.GetValues(typeof(SortField)))
			{
				if( field == SortField.LastAccessedField ||
					field == SortField.TotalSamplesField )
				{
					_sortDescending.Add(field, true);
				}
				else
				{
					_sortDescending.Add(field, false);
				}
			}

			_sortFieldByColumn = new Dictionary<int, SortField>();
			_sortFieldByColumn.Add(0, SortField.NameField);
			_sortFieldByColumn.Add(1, SortField.TotalSamplesField);
			_sortFieldByColumn.Add(2, SortField.DescriptionField);
			_sortFieldByColumn.Add(3, SortField.LastAccessedField);
			// The initial sort is by last access, which is descending by default.
			_sortField = SortField.LastAccessedField;

			InitialRecordingPath = appInfo.UserRecordingsDir;
			ErrorState = OpenError.None;
		}

		private void Repository_RecordingsChangedEvent(object sender, EventArgs e)
		{
			MvvmUtils.Invoke(() =>
			{
				UpdateFilteredList();
			});	//  UpdateFilteredList() creates an exception when run on non-GUI thread
		}

		public IEnumerable<RecordingBrowserData> FilteredRecordings
		{
			get { return _filteredRecordings; }
			protected set
			{
				SetValue(ref _filteredRecordings, value, nameof(FilteredRecordings));
			}
		}

		public RecordingBrowserData SelectedRecordingMetaData
		{
			get { return _selectedRecordingMetaData; }
			set
			{
				SetValue(ref _selectedRecordingMetaData, value, nameof(SelectedRecordingMetaData));
			}
		}

		public OpenError ErrorState { get; private set; }

		public string InitialRecordingPath { get; set; }

		public string SelectedRecordingPath { get; set; }

		public Recording ShowBrowserDialog(Control control)
		{
			Info.Log.LogTrace("ShowBrowserDialog()");
			// The list is rebuilt before the window opens so it reflects the current recent list
			// and repository contents.
			UpdateFilteredList();

			Recording selectedRecording = null;
			bool done = false;

			// The window is reopened after each failed open, so the loop ends only when a
			// recording loads or the window closes with neither a list entry nor a path selected.
			while (!done)
			{
				RecordingBrowserWindow win = new RecordingBrowserWindow(this);

				win.Owner = Window.GetWindow(control);
				win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
				win.ShowDialog();

				// ErrorState is reset on every pass, so after the method returns it reflects only
				// the last attempt.
				ErrorState = OpenError.None;
				// A selected list entry takes precedence over a typed or browsed path.
				if (SelectedRecordingMetaData != null)
				{
					Info.Log.LogInfo("ShowBrowserDialog(): Recording path=" + SelectedRecordingMetaData.FullPath);

					IEnumerable<Recording> recordingList = null;
					// A recording the manager already holds for the same data file path is reused
					// instead of reading the file again, and in that case the recent list is not
					// updated.
					recordingList = _recordingMgr.Recordings.Where((r) => r.DataFilePath == SelectedRecordingMetaData.FullPath);
					if (recordingList.Any())
					{
						selectedRecording = recordingList.First();
					}
					else
					{
						MemoryToolRecording rec = MemoryToolRecording.DeserializeFromFile(SelectedRecordingMetaData.FullPath);
						if (rec != null)
						{
							// Recordings opened from the list are typed History, while recordings
							// opened by path are typed File.
							selectedRecording = new Recording(rec, Recording.RecordingType.History);
							AppConfig.Instance.AddToRecentRecordings(rec, SelectedRecordingMetaData.FullPath);
						}
					}

					if (selectedRecording != null)
					{
						done = true;
					}
					else
					{
						ErrorState = OpenError.InvalidFile;
						CustomMessageBox msgBox = new CustomMessageBox(Resx.Main.RecordingBrowser_Bad_File_Message, Resx.Main.RecordingBrowser_Bad_File_Caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
						msgBox.Show(Window.GetWindow(control));
					}
				}
				else if (!string.IsNullOrEmpty(SelectedRecordingPath))
				{
					// The chosen path becomes the starting location for the next browse.
					InitialRecordingPath = SelectedRecordingPath;
					Info.Log.LogInfo("ShowBrowserDialog(): Recording path=" + SelectedRecordingPath);

					MemoryToolRecording rec = MemoryToolRecording.DeserializeFromFile(SelectedRecordingPath);
					if (rec != null)
					{
						selectedRecording = new Recording(rec, Recording.RecordingType.File);

						AppConfig.Instance.AddToRecentRecordings(rec, SelectedRecordingPath);
						done = true;
					}
					else
					{
						ErrorState = OpenError.InvalidFile;
						CustomMessageBox msgBox = new CustomMessageBox(Resx.Main.RecordingBrowser_Bad_File_Message, Resx.Main.RecordingBrowser_Bad_File_Caption, CustomMessageBoxType.ERROR, CustomMessageBoxButtons.Ok);
						msgBox.Show(Window.GetWindow(control));
					}
				}
				else
				{
					// With neither a list entry nor a path selected, this is treated as a cancel
					// and the method returns null.
					done = true;
				}
			}

			if (selectedRecording != null)
			{
				Info.Log.LogInfo("ShowBrowserDialog(): Returning recording " + selectedRecording.Summary);
			}
			else
			{
				Info.Log.LogInfo("ShowBrowserDialog(): Returning null");
			}
			return selectedRecording;
		}

		public void SortByColumnIndex(int index)
		{
			// An index outside 0 to 3 has no mapping, so the dictionary indexer throws
			// KeyNotFoundException before any state changes.
			_sortField = _sortFieldByColumn[index];
			// Clicking the same column again flips its direction, while clicking a different
			// column reuses that field's stored direction; for example, clicking column 1 twice
			// sorts samples descending and then ascending.
			if (index == _previousColumnIndex)
			{
				_sortDescending[_sortField] = !_sortDescending[_sortField];
			}
			UpdateFilteredList();
			// Stored after the rebuild, so the comparison above always sees the previous click.
			_previousColumnIndex = index;
		}

		private void UpdateFilteredList()
		{
			List<RecordingBrowserData> entries = new List<RecordingBrowserData>();

			//		First add recent recordings from the recent recording file
			IList<RecordingMetaData> alreadyAddedList = new List<RecordingMetaData>();
			// Recent entries whose file is missing or whose metadata fails to load are skipped
			// without any message.
			foreach(RecentRecordingMetaData recentMetaData in AppConfig.Instance.RecentRecordings)
			{
				if(File.Exists(recentMetaData.FullPath))
				{
					RecordingMetaData meta = RecordingMetaData.DeserializeFromFile(recentMetaData.FullPath);
					if (meta != null)
					{
						alreadyAddedList.Add(meta);
						// Recent entries use their stored access time, whereas repository entries
						// use the file's last modified time instead.
						RecordingBrowserData data = new RecordingBrowserData(meta, recentMetaData.TimeLastAccessed);
						entries.Add(data);
					}
				}
			}

			// Then check for more recordings in the rec repository
			IEnumerable<RecordingMetaData> memoryToolRecordingMetaDataList = _repository.Recordings();
			
			foreach (var meta in memoryToolRecordingMetaDataList)
			{
				//		Check if this meta data in rec repository has already been added via recent recording sharing a duplicate meta structure.
				//		It is OK if two memory tool recordings share same meta data with different stuff in file, but I think this scenerio would be
				//		unwanted and therefore am cancelling any meta data from file system rep that share meta data with recent recording.
				if (alreadyAddedList.Any(m => m.FullPath == meta.FullPath) == false)
				{
					entries.Add(new RecordingBrowserData(meta));
				}
			}

			// The OrderBy results are deferred LINQ queries over the local entries list, so the
			// sort runs again each time FilteredRecordings is enumerated.
			bool isDescending = _sortDescending[_sortField];
			// Every SortField value has a case, so FilteredRecordings is replaced on every
			// rebuild.
			switch (_sortField)
			{
				case SortField.NameField:
					if (isDescending)
					{
						FilteredRecordings = entries.OrderByDescending(m => m.Name);
					}
					else
					{
						FilteredRecordings = entries.OrderBy(m => m.Name);
					}
					break;

				case SortField.DescriptionField:
					if (isDescending)
					{
						FilteredRecordings = entries.OrderByDescending(m => m.Description);
					}
					else
					{
						FilteredRecordings = entries.OrderBy(m => m.Description);
					}
					break;

				case SortField.LastAccessedField:
					if (isDescending)
					{
						FilteredRecordings = entries.OrderByDescending(m => m.LastAccessed);
					}
					else
					{
						FilteredRecordings = entries.OrderBy(m => m.LastAccessed);
					}
					break;

				case SortField.TotalSamplesField:
					if (isDescending)
					{
						FilteredRecordings = entries.OrderByDescending(m => m.MetaData.TotalSamples);
					}
					else
					{
						FilteredRecordings = entries.OrderBy(m => m.MetaData.TotalSamples);
					}
					break;
			}
		}

		public class RecordingBrowserData
		{
			public RecordingBrowserData(RecordingMetaData metaData)
			{
				if (!string.IsNullOrEmpty(metaData.Name))
				{
					Name = metaData.Name;
				}
				else
				{
					// Without a name, the label joins the serial number and the original start
					// time formatted as year, month, day, an underscore, then hour, minute,
					// second.
					Name = (metaData.SerialNumber + "_" + metaData.OriginalStartTime.ToString("yyyyMMdd_HHmmss"));
				}

				Description = metaData.Description; 
				FullPath = metaData.FullPath;
				LastAccessed = metaData.LastModified;
				MetaData = metaData;
			}

			/// <summary>
			/// Same as the other constructor except that LastAccessed comes from the recent list
			/// instead of the metadata's modification time.
			/// </summary>
			public RecordingBrowserData(RecordingMetaData metaData, DateTime timeLastAccessed)
			{
				if (!string.IsNullOrEmpty(metaData.Name))
				{
					Name = metaData.Name;
				}
				else
				{
					Name = (metaData.SerialNumber + "_" + metaData.OriginalStartTime.ToString("yyyyMMdd_HHmmss"));
				}

				Description = metaData.Description; 
				FullPath = metaData.FullPath;
				LastAccessed = timeLastAccessed;
				MetaData = metaData;
			}

			public string Name { get; protected set; }
			public string Description { get; protected set; }
			public string FullPath { get; protected set; }
			public DateTime LastAccessed { get; protected set; }
			public RecordingMetaData MetaData { get; protected set; }
		}

		public enum OpenError
		{
			None,
			InvalidFile,
			RepositoryRetrievalError,
		}

		private enum SortField
		{
			LastAccessedField,
			NameField,
			DescriptionField,
			TotalSamplesField,
		}
	}
}
