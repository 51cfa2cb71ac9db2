using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lorvarix.MemoryToolLib.Utils
{
    /// <summary>   
    /// ConsumerJob class that wraps a queue with a consumer thread to process items in the queue
    /// </summary>
    /// <typeparam name="T">Type of items in the queue</typeparam>
    public class ConsumerJob<T>
    {        
        /// <summary>   
        /// Signal the consumer thread has been requested to stop
        /// </summary>
        volatile bool _shutdown;

        /// <summary>   
        /// Lock object to synchronize access to job state and queue
        /// </summary>
        object _syncObject;

        /// <summary>   
        /// Queue provide memory for enqueuing items to be consumed
        /// </summary>
        Queue<T> _queue;

        /// <summary>   
        /// Action to be performed on consumption
        /// </summary>
        Action<T> _consumeOne;

        /// <summary>   
        /// How long to wait for the consumer thread on stop
        /// </summary>
        int _stopTimeoutMilliseconds;

        /// <summary>   
        /// Consumer thread name for as background thread
        /// </summary>
        string _name;

        /// <summary>   
        /// Thread object running the consumer
        /// </summary>
        Thread _consumerThread;

        /// <summary>
        /// Constructs the Consumer job
        /// </summary>
        /// <param name="consumeOne">Action to be performed when an item is dequeued</param>
        /// <param name="name">Consumer thread name</param>
        /// <param name="stopTimeoutMs">How long to wait in millis for thread join on stop</param>
        public ConsumerJob(Action<T> consumeOne, string name = "Consumer", int stopTimeoutMs = 5000)
        {
            // Starting as shut down means nothing is running yet. Items passed to Enqueue before
            // Start are dropped without notice.
            _shutdown = true;
            _syncObject = new object();
            _queue = new Queue<T>();
            _consumeOne = consumeOne;
            _stopTimeoutMilliseconds = stopTimeoutMs;
            _name = name;
        }

        /// <summary>
        /// Starts the consumer job, which spins up a thread to consume queue items as needed
        /// </summary>
        public void Start()
        {
            lock (_syncObject)
            {
                if(_shutdown)
                {
                    _shutdown = false;

                    _consumerThread = new Thread(ConsumerThread);
                    _consumerThread.Name = _name;
                    _consumerThread.Start();
                }
            }
        }

        /// <summary>
        /// Stops the consumer job, signals thread to stop and then waits for it to do so
        /// </summary>
        public void Stop()
        {
            var stopping = false;

            lock (_syncObject)
            {
                if(!_shutdown)
                {
                    _shutdown = true;
                    stopping = true;
                    // The consumer only waits when the queue is empty, so a pulse is only needed
                    // then. If items remain, they are still consumed, and the thread exits at the
                    // next empty check.
                    if(!(_queue.Any()))
                        Monitor.Pulse(_syncObject);
                }
            }

            if (stopping)
                _consumerThread.Join(_stopTimeoutMilliseconds);
        }

        /// <summary>
        /// Stop immediately, clearing the queue and interrupting the thread
        /// </summary>
        public void HardStop()
        {
            lock (_syncObject)
            {
                if (!_shutdown)
                {
                    _shutdown = true;
                    _queue.Clear();
                    // HardStop does not wait. The interrupt raises ThreadInterruptedException at
                    // the consumer's next blocking call, and the handler below swallows it because
                    // _shutdown is already set.
                    _consumerThread.Interrupt();
                }
            }
        }

        /// <summary>
        /// Add an item to the queue and let the consumer know it can process it
        /// </summary>
        /// <param name="item">Action data to be processed by consumeOne</param>
        public void Enqueue(T item)
        {
            lock (_syncObject)
            {
                if (!_shutdown)
                {
                    _queue.Enqueue(item);
                    Monitor.Pulse(_syncObject);
                }
            }
        }

        /// <summary>
        /// Add items to the queue and let the consumer know it can process them
        /// </summary>
        /// <param name="items">Action data to be processed by consumeOne</param>
        public void Enqueue(IEnumerable<T> items)
        {
            lock (_syncObject)
            {
                if (!_shutdown)
                {
                    foreach(var item in items)
                    {
                        _queue.Enqueue(item);
                    }
                    // One pulse is enough for a batch because only the single consumer thread ever
                    // waits on this lock.
                    Monitor.Pulse(_syncObject);
                }
            }
        }

        /// <summary>
        /// Main method undertaken by the thread, that waits for elements to be enqueued and processes them
        /// </summary>
        void ConsumerThread()
        {
            try
            {
                while (true)
                {
                    var hasData = false;
                    T item = default(T);

                    // Set flags within critical section

                    lock (_syncObject)
                    {
                        if (_queue.Any())
                        {
                            item = _queue.Dequeue();
                            hasData = true;
                        }
                        else
                        {
                            if (_shutdown)
                                break;

                            // Wait releases the lock. After waking, the loop rechecks the queue
                            // rather than assuming an item is there, since Stop also pulses.
                            Monitor.Wait(_syncObject);
                        }
                    }

                    // Perform any consumption outside the critical section

                    if (hasData)
                    {
                        try
                        {
                            // This runs outside the lock so that a slow consumer does not block
                            // Enqueue. Any exception it throws ends the thread.
                            _consumeOne(item);
                        }
                        catch (ThreadInterruptedException)
                        {
                            throw;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (ThreadInterruptedException)
            {
                // An interrupt is expected only after HardStop. Any other interrupt is rethrown.
                if (!_shutdown)
                    throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

    }
}
