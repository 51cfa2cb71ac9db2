using System;
using System.Threading;

namespace Lorvarix.MemoryToolLib.Utils
{
    /// <summary>   
    /// Periodic job class used to implement a timer function repeatedly in a background thread
    /// </summary>
    public class PeriodicJob
    {
        /// <summary>   
        /// Boolean field to signal a thread is not running and exit flag should be set
        /// </summary>
        volatile bool _stopped;

        /// <summary>   
        /// Whether to wait before the first action or afterwards
        /// </summary>
        readonly bool _waitBeforeAction;

        /// <summary>   
        /// The action performed when the period lapses
        /// </summary>
        readonly Action _action;

        /// <summary>   
        /// Thread object running the PeriodicJob
        /// </summary>
        Thread _thread;

        /// <summary>   
        /// The waiting period
        /// </summary>
        readonly TimeSpan _period;

        /// <summary>   
        /// Thread name for the background thread
        /// </summary>
        readonly string _name;
        
        /// <summary>   
        /// Constructs the Periodic job.
        /// </summary>
        /// <param name="action">The Action to perform every period</param>
        /// <param name="period">The length of the period (can specify zero for cont.)</param>
        /// <param name="waitBeforeAction">Whether to wait for a period before the first or after the first</param>
        /// <param name="name">Name of the job thread</param>
        public PeriodicJob(Action action, TimeSpan period, bool waitBeforeAction = true, string name = "Periodic")
        {
            // True means no thread is running, so the first Start creates one.
            _stopped = true;
            _period = period;
            _action = action;
            _waitBeforeAction = waitBeforeAction;
            _name = name;
        }

        /// <summary>   
        /// Starts the background thread that implements the job periodically performing the Action
        /// </summary>
        public void Start()
        {
            if (_stopped)
            {
                _stopped = false;
                _thread = new Thread(ThreadBody);
                _thread.Name = _name;
                _thread.Start();
            }
        }

        /// <summary>
        /// Stops the background thread that implements the job, from periodically performing the Action
        /// </summary>
        public void Stop()
        {
            if (!_stopped)
            {
                _stopped = true;
                // The interrupt cuts short a pending sleep. If the action is running, the
                // interrupt arrives at its next blocking call, and the loop exits on the _stopped
                // check.
                _thread.Interrupt();
            }
        }

        /// <summary>
        /// Waits for the remainder of the period, based on the start time of the action
        /// </summary>
        /// <param name="actionStartTime">UTC time when the action was started</param>
        void Wait(DateTime actionStartTime)
        {
            var nextTime = actionStartTime.Add(_period);
            // Timing is measured from the start of one action to the start of the next. With a
            // period of 100 ms and an action taking 30 ms, this sleeps about 70 ms. If the action
            // takes over 100 ms, it does not sleep and the next action runs at once.
            TimeSpan sleepTime = nextTime - DateTime.UtcNow;

            if (sleepTime.Ticks > 0)
                Thread.Sleep(sleepTime);
        }

        /// <summary>
        /// Main method undertaken by the thread, the periodic action and waits sequentially
        /// </summary>
        void ThreadBody()
        {
            try
            {
                // With a zero period the action runs exactly once and the thread ends; there is no
                // loop.
                if (_period.Ticks == 0)
                {
                    _action();
                }
                else
                {
                    // Seeding with the current time makes waitBeforeAction delay the first run by
                    // one full period.
                    var actionLast = DateTime.UtcNow;

                    while (!_stopped)
                    {
                        if (_waitBeforeAction)
                            Wait(actionLast);

                        try
                        {
                            actionLast = DateTime.UtcNow;
                            _action();
                        }
                        catch (ThreadInterruptedException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            throw;
                        }

                        if (!_waitBeforeAction)
                            Wait(actionLast);
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // The interrupt is swallowed only when Stop requested it.
                if (!_stopped)
                    throw;
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
