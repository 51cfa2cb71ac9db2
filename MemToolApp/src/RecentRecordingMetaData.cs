/*
 * Pairs the full path of a recording file with the time it was last accessed.
 */
using System;

namespace MemToolApp
{
  public class RecentRecordingMetaData
  {
    public DateTime TimeLastAccessed { get; set; }

    public string FullPath { get; set; }
  }
}
