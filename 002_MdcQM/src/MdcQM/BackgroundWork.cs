/*
 * Runs work items on one background thread that wakes on an exit signal, a next signal or a
 * heartbeat timeout. Each wake other than exit calls the listener's Heartbeat. It then, under a
 * lock, collects the items that need work and drops those in the Remove state. Last, it calls
 * HaWorking on the collected items outside the lock. Add and Raise feed this loop, and Stop
 * signals exit and returns the items that are left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MdcQM
{
    public class BackgroundWork
    {
        Thread threadWorker;
        AutoResetEvent evtExit;
        AutoResetEvent evtNext;

        public BackgroundWork(IBackgroundListener listener, int heartbeat_ms)
        {
            Listener = listener;
            HeartbeatMS = heartbeat_ms;
            evtExit = new AutoResetEvent(false);
            evtNext = new AutoResetEvent(false);
        }

        public IBackgroundListener Listener { get; private set; }
        public int HeartbeatMS { get; private set; }

        public bool IsRunning
        {
            get
            {
                if (threadWorker == null)
                {
                    return false;
                }
                return threadWorker.IsAlive;
            }
        }

        public void Start()
        {
            if (threadWorker == null)
            {
                // Items from an earlier run are discarded before the new thread starts.
                Works_.Clear();
                threadWorker = new Thread(work_thread);
                threadWorker.Start();
            }
        }

        public WorkItemBase[] Stop()
        {
            // Clearing the field first makes IsRunning false at once, so Add ignores new items
            // while the thread is still finishing.
            Thread t = threadWorker;
            this.threadWorker = null;

            WorkItemBase[] ret;
            if (t != null)
            {
                evtExit.Set();
                // Waits at most ten seconds; the remaining items are returned even if the thread
                // has not exited.
                t.Join(10000);
                lock (this)
                {
                    ret = Works_.ToArray();
                    Works_.Clear();
                }
            }
            else
            {
                return new WorkItemBase[] { };
            }
            return ret;
        }

        List<WorkItemBase> Works_ = new List<WorkItemBase>();

        public void Add(WorkItemBase Item)
        {
            // Items added while no thread is running are dropped and get no Runner.
            if (!IsRunning)
            {
                return;
            }
            lock (this)
            {
                // Runner lets the item wake this loop later, as AsyncResponse does through Raise.
                Item.Runner = this;
                Works_.Add(Item);
            }
            Raise();
        }

        public void Raise()
        {
            evtNext.Set();
        }

        /// <summary>
        /// momery snapshot
        /// </summary>
        /// <returns></returns>
        public WorkItemBase[] SnapWorks()
        {
            WorkItemBase[] Snap;
            lock (this)
            {
                Snap = Works_.ToArray();
            }
            return Snap;
        }

        public int WorksCount { get { return Works_.Count; } }

        private void work_thread()
        {
            WaitHandle[] evts = new WaitHandle[] { evtExit, evtNext };
            bool running = true;

            List<WorkItemBase> ws_actived = new List<WorkItemBase>();
            while (running)
            {
                // The result is 0 for exit, 1 for next, or WaitTimeout after HeartbeatMS with no
                // signal; if both events are set, exit is reported because WaitAny returns the
                // lowest index.
                int waitret = WaitHandle.WaitAny(evts, HeartbeatMS);

                switch (waitret)
                {
                    case 0:
                        // exit
                        running = false;
                        break;

                    case 1:
                    // A heartbeat with no signal still runs a full pass over the items.
                    case WaitHandle.WaitTimeout:
                        // request next
                        Listener.Heartbeat();
                        List<WorkItemBase> ws_retained = new List<WorkItemBase>(Works_.Capacity);
                        ws_actived.Clear();

                        lock (this)
                        {
                            foreach (WorkItemBase x in Works_)
                            {
                                // The two checks are independent: an item that needs work but is
                                // already in Remove still gets this pass's call and is then
                                // dropped.
                                if (x.NeedWork)
                                {
                                    ws_actived.Add(x);
                                }
                                if (x.State != WorkState.Remove)
                                {
                                    ws_retained.Add(x);
                                }
                            }
                            Works_ = ws_retained;
                        }

                        // Items run outside the lock, so Add and SnapWorks on other threads are
                        // not blocked while they work.
                        foreach (WorkItemBase x in ws_actived)
                        {
                            x.HaWorking();
                        }
                        break;
                }
            }
        }
    }
}
