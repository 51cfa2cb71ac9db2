using System;
using System.Linq;
using System.Threading;

namespace Lorvarix.MemoryToolLib.Utils
{
    public class StartStopJob
    {
        /// <summary>   
        /// Boolean field to signal a thread is not running and exit flag should be set
        /// </summary>
        volatile bool _stopped;

        /// <summary>   
        /// Thread object running the StartStopJob
        /// </summary>
        Thread _thread;

        /// <summary>   
        /// The Action to perform when the job starts, accepting start arguments
        /// </summary>
        readonly Action<string[]> _startAction;

        /// <summary>   
        /// The Action to perform when the job ends, allowable to be left null
        /// </summary>
        readonly Action _stopAction;

        /// <summary>   
        /// The time limit the job has to stop once requested
        /// </summary>
        readonly TimeSpan _stopTimeLimit;

        /// <summary>   
        /// Start arguments saved for the thread
        /// </summary>
        string[] _startArgs;

        /// <summary>   
        /// Thread name for the background thread
        /// </summary>
        readonly string _name;
        
        /// <summary>   
        /// Constructs the StartStop job.
        /// </summary>
        /// <param name="startAction">The Action to perform when the thread starts</param>
        /// <param name="stopAction">The Action to perform when the thread is stopped (can pass null)</param>
        /// <param name="stopTimeLimit">Time limit for the stop action</param>
        /// <param name="name">Name of the job thread</param>
        public StartStopJob(Action<string[]> startAction, Action stopAction, TimeSpan stopTimeLimit, string name = "StartStop")
        {
            _stopped = true;
            _startAction = startAction;
            _stopAction = stopAction;
            _stopTimeLimit = stopTimeLimit;
            _name = name;
        }

        /// <summary>   
        /// Starts the background thread that implements the job
        /// </summary>
        public void Start(string[] args)
        {
            lock (this)
            {
                if (_stopped)
                {
                    _startArgs = args;
                    _stopped = false;
                    _thread = new Thread(JobThread);
                    _thread.Name = _name;
                    _thread.Start();
                }
            }
        }

        /// <summary>
        /// Signals that the background thread should stop running
        /// </summary>
        public void Stop()
        {
            Thread threadToWait = null;

            lock (this)
            {
                if (!_stopped)
                {
                    threadToWait = _thread;

                    _stopped = true;
                    Monitor.Pulse(this);

                }
            }

            if ((threadToWait != null) && !(threadToWait.Join(_stopTimeLimit)))
            {
                throw new TimeoutException("Job '" + _name + "' did not stop within " + _stopTimeLimit + ".");
            }
        }

        /// <summary>
        /// Main method undertaken by the thread
        /// </summary>
        void JobThread()
        {
            try
            {
                try
                {
                    _startAction(_startArgs);
                }
                catch (ThreadInterruptedException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw e;
                }

                if (_stopAction == null)
                    return;

                while (true)
                {
                    lock (this)
                    {
                        if (_stopped)
                        {
                            try
                            {
                                _stopAction();
                            }
                            catch (ThreadInterruptedException)
                            {
                                throw;
                            }
                            catch (Exception)
                            {
                                throw;
                            }

                            break;
                        }
                        else
                            Monitor.Wait(this);
                    }

                }
            }
            catch (ThreadInterruptedException)
            {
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
