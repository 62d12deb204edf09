/*
 * Application log. Append records an item in an in-memory history capped at 10000 items, queues it
 * for the file and raises Add. A writer thread wakes every 2.5 seconds, drains the queue under its
 * lock and writes the lines outside the lock, so callers never wait on file I/O. Each instance
 * writes a cp950-encoded file under base_path/Log, named from its creation time down to the
 * millisecond. Stop ends the writer, which flushes whatever is still queued before the file is
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Threading;
using System.IO;

namespace MdcQM
{
  // Shared Log Class
  public class LogCenter
  {
    public static LogCenter Log;

    public delegate void LogEventHandler(LogItem Item);
    public enum LogState
    {
      Information = 0,
      Warning = 1,
      Error = 2
    }

    public struct LogItem
    {
      public DateTime Time;
      public LogState State;
      public string Service;
      public string Description;
      public LogItem(LogState mode, string service, string description)
      {
        this.Time = DateTime.Now;
        this.State = mode;
        this.Service = service;
        this.Description = description;
      }

      /// <summary>
      /// Indexed by the State's int value, so only the three defined states map to a letter.
      /// </summary>
      static char[] ModeChar = new char[] { 'I', 'W', 'E' };
      public string TimeString { get { return Time.ToString("yyyy/MM/dd HH:mm:ss.fff"); } }
      /// <summary>
      /// A Warning from service "IB" renders as the time, then "[IB    ]" padded to 6 characters,
      /// then "[W]", then the description.
      /// </summary>
      public override string ToString()
      {
        return string.Format("{0} [{1,-6}] [{2}] {3}"
          , this.TimeString
          , this.Service
          , ModeChar[(int)this.State]
          , this.Description);
      }
    }

    Thread threadWrite;
    AutoResetEvent evtExit;

    public Queue<LogItem> LogItems;
    Queue<LogItem> WaitWriteItems;
    StreamWriter sw_;
    TextWriter tw_;
    public string LogPath { get; private set; }
    public string FileName { get; private set; }
    public string LogFullFileName { get; private set; }
    bool running = true;

    public LogCenter(string base_path)
    {
      LogPath = Path.Combine(base_path, "Log");
      if (Directory.Exists(LogPath) == false)
        Directory.CreateDirectory(LogPath);
      // Including milliseconds in the name means instances created in different milliseconds open
      // different files.
      FileName = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".log";
      LogFullFileName = Path.Combine(LogPath, FileName);

      LogItems = new Queue<LogItem>();
      WaitWriteItems = new Queue<LogItem>();

      // Opened in append mode with AutoFlush, so each written line reaches the file at once.
      sw_ = new StreamWriter(LogFullFileName, true, Encoding.GetEncoding(950/*cp950*/));
      sw_.AutoFlush = true;
      tw_ = sw_;

      threadWrite = new Thread(WriteLogThread);
      evtExit = new AutoResetEvent(false);
      threadWrite.Start();
    }

    /// <summary>
    /// WaitAny returns 0 when evtExit is set, which ends the loop, and WaitTimeout after 2500 ms,
    /// which triggers a flush. An item can therefore wait up to about 2.5 seconds before it is
    /// written.
    /// </summary>
    private void WriteLogThread()
    {
      int idx;
      WaitHandle[] evts = new WaitHandle[] { evtExit };
      bool loopRunning = true;
      List<LogItem> Items;

      while (loopRunning)
      {
        idx = WaitHandle.WaitAny(evts, 2500);
        if (idx == 0)
        {
          loopRunning = false;
          break;
        }
        if (idx == WaitHandle.WaitTimeout)
        {
          Items = null;
          lock (WaitWriteItems)
          {
            if (WaitWriteItems.Count > 0)
            {
              Items = new List<LogItem>(WaitWriteItems.Count);
              Items.AddRange(WaitWriteItems);
              WaitWriteItems.Clear();
            }
          }

          if (Items != null)
            foreach (LogItem i in Items)
              this.tw_.WriteLine(i.ToString());
        }
      }

      { // last flush
        // The remaining items are copied but not cleared, since the thread exits right after
        // writing them.
        List<LogItem> lastItems = null;
        lock (WaitWriteItems)
        {
          if (WaitWriteItems.Count > 0)
          {
            lastItems = new List<LogItem>(WaitWriteItems.Count);
            lastItems.AddRange(WaitWriteItems);
          }
        }

        if (lastItems != null)
          foreach (LogItem i in lastItems)
            this.tw_.WriteLine(i.ToString());
      }
    }

    public event LogEventHandler Add;
    /// <summary>
    /// Clearing running first, under the queue's lock, makes later Append calls queue nothing, so
    /// nothing is queued after the final flush. Waits up to 10 seconds for the writer before
    /// closing the file.
    /// </summary>
    public void Stop()
    {
      lock (WaitWriteItems)
        running = false;

      evtExit.Set();
      threadWrite.Join(10000);

      sw_.Close();
    }
    /// <summary>
    /// Returns at once after Stop. The running check repeated under the lock stops an item from
    /// reaching the write queue once Stop has passed its own lock.
    /// </summary>
    public void Append(LogState mode, string service, string description)
    {
      if (!running)
        return;

      LogItem item = new LogItem(mode, service, description);
     
      lock (LogItems)
      {
        LogItems.Enqueue(item);
        // When the 10001st item arrives, the oldest is dropped, so the history holds at most
        // 10000.
        if (LogItems.Count > 10000)
          LogItems.Dequeue();
      }

      lock (WaitWriteItems)
      {
        if (running)
          WaitWriteItems.Enqueue(item);
      }

      // The delegate is copied to a local so it cannot become null between the check and the call.
      // Handlers run on the caller's thread.
      LogEventHandler ev = this.Add;
      if (ev != null)
        ev(item);
    }
  }
}
