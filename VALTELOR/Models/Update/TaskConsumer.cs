/*
 * Runs update tasks through two stages, download then install, each driven by its own polling
 * thread. Enqueue drops any task whose ProductCode is already waiting in a download queue, files
 * the rest under their Priority level, and starts both threads on first use. The download thread
 * takes the most urgent queued task, waits for the single download slot, then downloads and
 * validates on a pool task; a valid result moves to the install queue. The install thread installs
 * one task at a time. It first defers any task while a more urgent one is still queued for
 * install, downloading, or waiting to download.
 */
using CCSharpUtils.CCSystem.Validator;
using CCSharpUtils.ExceptionHelper;
using VALTELOR.Kernel;
using VALTELOR.Kernel.Extension;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public class TaskConsumer : ITaskConsumer, IDisposable
    {
        /// <summary>
        /// With one slot per stage, only one download and one install run at a time, and the
        /// monitor thread blocks on the slot meanwhile.
        /// </summary>
        private static readonly int _maxDownloadTask = 1;
        private static readonly int _maxInstallTask = 1;

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private readonly object _downloadQueueLock = new object();
        private readonly object _installQueueLock = new object();

        private CancellationTokenSource _cts = new CancellationTokenSource();
        private SemaphoreSlim _downloadSemaphore = new SemaphoreSlim(_maxDownloadTask);
        private SemaphoreSlim _installSemaphore = new SemaphoreSlim(_maxInstallTask);
        /// <summary>
        /// Counts tasks enqueued but not yet finished with; IsFinished needs it at zero or below.
        /// </summary>
        private int _totalInstallTaskCount = 0;
        /// <summary>
        /// Number of download queues, keyed 0 to _priorityLevels - 1; a task's Priority must be one
        /// of these keys.
        /// </summary>
        private int _priorityLevels = 3;

        /// <summary>
        /// Failures here are logged, not thrown. The threads are only created here; Enqueue starts
        /// them.
        /// </summary>
        public TaskConsumer(int priorityLevels)
        {
            try
            {
                _priorityLevels = priorityLevels;
                InitializeThread();
                Downloading = new BlockingCollection<IUpdatable>();
                InitializeDownloadQueue();
                InitializeInstallQueue();
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// DownloadAdded, and UpdateCanceled before a download starts, are raised on the download
        /// thread; the other events are raised on pool tasks, not on the caller's thread.
        /// </summary>
        public event Action<IUpdatable> DownloadDone;
        public event Action<IUpdatable> UpdateDone;
        public event Action<IUpdatable> DownloadAdded;
        public event Action<IUpdatable> UpdateCanceled;
        public event Action<IUpdatable> UpdateError;

        #region properties
        public bool IsAlive => DownloadThread.IsAlive || InstallThread.IsAlive;

        /// <summary>
        /// True only while at least one thread is alive, no slot is taken and no enqueued task is
        /// outstanding.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                return IsAlive &&
                    DownloadingTaskCount == 0 &&
                    InstallTaskCount == 0 &&
                    _totalInstallTaskCount <= 0;
            }
        }

        /// <summary>
        /// Slots in use: with one slot, a CurrentCount of 0 gives 1 running download.
        /// </summary>
        public int DownloadingTaskCount => _maxDownloadTask - _downloadSemaphore.CurrentCount;
        public int InstallTaskCount => _maxInstallTask - _installSemaphore.CurrentCount;

        /// <summary>
        /// Maps each priority level to a FIFO queue; level 0 is served first.
        /// </summary>
        public Dictionary<int, Queue<IUpdatable>> DownloadQueue { get; private set; }

        /// <summary>
        /// if updateTask.priority < All element of Downloading List
        /// updateTask cannot be installed immediately.
        /// </summary>
        public BlockingCollection<IUpdatable> Downloading { get; private set; }

        /// <summary>
        /// New tasks are used to enqueue install task. 
        /// </summary>
        public Queue<IUpdatable> InstallQueue { get; private set; }
        public Thread DownloadThread { get; private set; }
        public Thread InstallThread { get; private set; }
        #endregion

        /// <summary>
        /// Clean and release resources.
        /// </summary>
        public void Dispose()
        {
            // Cancels first so both loops stop at their next check. The releases then free a
            // monitor thread blocked in Wait, so the joins can return; Join waits without a
            // timeout.
            _cts.Cancel();
            _logger.Debug("Wait for closing download thread.");
            _downloadSemaphore.Release();
            WaitThread(DownloadThread);
            _logger.Debug("Wait for closing install thread.");
            _installSemaphore.Release();
            WaitThread(InstallThread);
            _logger.Trace("Consumer has been disposed.");
        }

        /// <summary>
        /// Enqeue update task to task queue.
        /// </summary>
        /// <param name="task">The task that will be download and update.</param>
        public void Enqueue(IUpdatable task)
        {
            // Wraps the single task in a one-item batch so it goes through the same duplicate
            // check.
            var queue = new Queue<IUpdatable>();
            queue.Enqueue(task);
            Enqueue(queue);
        }

        /// <summary>
        /// To enqueue multiple driver tasks at a time.
        /// </summary>
        /// <param name="tasks">The driver to be enqueued.</param>
        public void Enqueue(Queue<IUpdatable> tasks)
        {
            try
            {
                // The lock keeps duplicate detection and enqueueing atomic against the download
                // thread's dequeue.
                lock (_downloadQueueLock)
                {
                    // A null batch throws here and, like any failure in this method, is only
                    // logged. A Priority outside the known levels makes the lookup throw partway,
                    // so earlier tasks in the batch stay queued and this call does not start the
                    // threads.
                    ArgumentValidator.NotNull(tasks, nameof(tasks), "Cannot enqeue null tasks.");
                    _logger.Trace($"Try to enqueue {tasks.Count} update tasks: {string.Join(", ", tasks)}");
                    EnqueueNotDuplicatedTasks(tasks);
                    StartConsumeTask();
                }
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        #region private method
        /// <summary>
        /// Runs once per poll of the download thread. The queue lock is held only while dequeuing,
        /// so Enqueue is not blocked during the slot wait.
        /// </summary>
        internal void DequeueDownloadTaskThenExecute()
        {
            IUpdatable updateTask = null;

            lock (_downloadQueueLock)
            {
                updateTask = DequeueDownloadTask();
            }

            // When nothing is queued, the call returns and the thread sleeps before polling again.
            if (updateTask != null)
            {
                _logger.Debug($"{updateTask} is waiting for downloading.");
                // Blocks the download thread until the running download frees the slot.
                _downloadSemaphore.Wait();
                _logger.Debug($"Start to download {updateTask}.");
                DownloadAdded?.Invoke(updateTask);
                updateTask.SetUpdateState(UpdateState.Downloading);

                // A task cancelled while waiting gives its slot back at once, is set Idle and
                // counts as finished.
                if (updateTask.IsCanceled)
                {
                    updateTask.SetUpdateState(UpdateState.Idle);
                    _downloadSemaphore.Release();
                    Interlocked.Decrement(ref _totalInstallTaskCount);
                    UpdateCanceled?.Invoke(updateTask);
                    return;
                }

                // The download runs on a pool task so the thread can keep polling; if the token is
                // already cancelled, the pool task does not run.
                Task.Factory.StartNew(() =>
                    {
                        bool isError = false;
                        bool isExitWithoutSemaphoreRelease = false;
                        
                        try
                        {
                            ExecuteDownloadTaskAndValidateFile(updateTask);
                        }
                        catch (UpdateFailException ex)
                        {
                            isError = true;
                            _logger.Error("[DequeueDownloadTaskThenExecute] Exception 'UpdateFailException' occurred while downloading driver. Message: " + ex.Message);
                            updateTask.SetUpdateFailed(ex.ErrorCode);
                        }
                        catch (System.Exception ex)
                        {
                            isError = true;
                            _logger.Error("[DequeueDownloadTaskThenExecute] Exception occurred while downloading driver. Message: " + ex.Message);
                            SetErrorCode(updateTask, ex);
                        }
                        finally
                        {
                            // After cancellation the slot is not given back and no events are
                            // raised.
                            if (_cts.IsCancellationRequested)
                            {
                                isExitWithoutSemaphoreRelease = true;
                            }
                            else
                            {
                                _downloadSemaphore.Release();
                            }

                            // A failed or cancelled download never reaches the install stage.
                            if (isError || updateTask.IsCanceled)
                            {
                                Interlocked.Decrement(ref _totalInstallTaskCount);
                            }
                        }

                        if (isExitWithoutSemaphoreRelease)
                        {
                            return;
                        }

                        if (isError)
                        {
                            UpdateError?.Invoke(updateTask);
                        }
                        else
                        {
                            // A download that ended as cancelled without an exception is reported
                            // as cancelled, not done.
                            if (updateTask.IsCanceled) 
                            {
                                UpdateCanceled?.Invoke(updateTask);
                            }
                            else 
                            {
                                DownloadDone?.Invoke(updateTask);
                            }                            
                        }
                    },
                    _cts.Token);
            }
        }

        internal void DequeueInstallTaskThenExecute()
        {
            IUpdatable updateTask = null;

            // Only this thread dequeues, so a non-zero count seen outside the lock still holds at
            // Dequeue.
            if (InstallQueue.Count > 0)
            {
                lock (_installQueueLock)
                {
                    updateTask = InstallQueue.Dequeue();
                }

                if (updateTask != null)
                {
                    // A more urgent task still queued or downloading goes first: this one goes
                    // back to the install queue for a later pass.
                    if (!CanInstallNow(updateTask))
                    {
                        // Re-enqueued at the back, so tasks behind it in the install queue get
                        // their turn first.
                        EnqueueInstallTask(updateTask);
                        return;
                    }

                    // Waits until the running install frees the slot, holding up the install
                    // thread meanwhile.
                    _installSemaphore.Wait();

                    Task.Factory.StartNew(() =>
                    {
                        bool isError = false;
                        bool isExitWithoutSemaphoreRelease = false;

                        try
                        {
                            // Install exceptions are mapped to error codes here, the same way as
                            // download ones.
                            updateTask.Install();
                        }
                        catch (UpdateFailException ex)
                        {
                            isError = true;
                            _logger.Error("[DequeueInstallTaskThenExecute] Exception 'UpdateFailException' occurred while installing driver. Message: " + ex.Message);
                            updateTask.SetUpdateFailed(ex.ErrorCode);
                        }
                        catch (System.Exception ex)
                        {
                            isError = true;
                            _logger.Error("[DequeueInstallTaskThenExecute] Exception occurred while installing driver. Message: " + ex.Message);
                            SetErrorCode(updateTask, ex);
                        }
                        finally
                        {
                            if (_cts.IsCancellationRequested)
                            {
                                isExitWithoutSemaphoreRelease = true;
                            }
                            else
                            {
                                _installSemaphore.Release();
                            }

                            // Every install dequeued past the priority check lowers the
                            // outstanding count exactly once, whether it succeeds or fails.
                            Interlocked.Decrement(ref _totalInstallTaskCount);
                        }

                        if (isExitWithoutSemaphoreRelease)
                        {
                            return;
                        }

                        if (isError)
                        {
                            UpdateError?.Invoke(updateTask);
                        }
                        else
                        {
                            UpdateDone?.Invoke(updateTask);
                        }
                    },
                    _cts.Token);
                }
            }
        }

        /// <summary>
        /// Takes the first task from the lowest-numbered non-empty level, or returns null when all
        /// levels are empty. The caller must hold _downloadQueueLock.
        /// </summary>
        internal IUpdatable DequeueDownloadTask()
        {
            IUpdatable updateTask = null;

            // Example: with levels 0, 1 and 2, where level 0 is empty and level 1 holds A then B,
            // A is returned and B waits.
            for (int i = 0; i < _priorityLevels; i++)
            {
                if (DownloadQueue[i].Count > 0)
                {
                    updateTask = DownloadQueue[i].Dequeue();
                }

                if (updateTask != null)
                {
                    _logger.Info($"Dequeue {updateTask} from [{i}] queue.");
                    break;
                }
            }

            return updateTask;
        }

        internal void ExecuteDownloadTaskAndValidateFile(IUpdatable updateTask)
        {
            if (updateTask != null)
            {
                // The task is registered as downloading for the whole attempt, so CanInstallNow
                // holds back less urgent installs until it leaves.
                Downloading.Add(updateTask);
                try
                {
                    // A Cancelled code returns quietly without an install; any other failure is
                    // thrown for the caller to report.
                    var errorCode = Download(updateTask);

                    if (errorCode == UpdateErrorCode.NoError)
                    {
                        // Only a task that passes Validate reaches the install queue; otherwise it
                        // is marked DownloadedDataCorrupted and thrown.
                        if (updateTask.Validate())
                        {
                            EnqueueInstallTask(updateTask);
                        }
                        else
                        {
                            errorCode = UpdateErrorCode.DownloadedDataCorrupted;
                            updateTask.SetUpdateFailed(errorCode);
                            throw new UpdateFailException(errorCode);
                        }
                    }
                    else if (errorCode != UpdateErrorCode.Cancelled)
                    {
                        throw new UpdateFailException(errorCode);
                    }
                }
                finally
                {
                    // A failed download leaves too, or it would hold back less urgent installs.
                    Downloading.Remove(updateTask);
                }
            }
        }

        /// <summary>
        /// Disk-full exceptions map to InsufficientHardDriveSpace; everything else maps to
        /// UnknownError.
        /// </summary>
        private static void SetErrorCode(IUpdatable updateTask, System.Exception ex)
        {
            if (IOExceptionHelper.IsHardDiskFull(ex))
            {
                updateTask.SetUpdateFailed(UpdateErrorCode.InsufficientHardDriveSpace);
                return;
            }

            updateTask.SetUpdateFailed(UpdateErrorCode.UnknownError);
        }

        private void EnqueueInstallTask(IUpdatable updateTask)
        {
            lock (_installQueueLock)
            {
                InstallQueue.Enqueue(updateTask);
            }
        }

        /// <summary>
        /// A null or already ended thread is skipped, so Dispose also works before the threads were
        /// started.
        /// </summary>
        private void WaitThread(Thread thread)
        {
            if (thread != null)
            {
                _logger.Trace("Consumer set manual stop event.");

                if (thread.IsAlive)
                {
                    _logger.Trace("Update thread is alive.");
                    thread.Join();
                }
            }
        }

        /// <summary>
        /// Only an alive thread is skipped; Thread.Start throws for a thread that has already
        /// ended, and StartConsumeTask logs that.
        /// </summary>
        private void StartThreadIfNeeded(Thread thread)
        {
            if (thread.IsAlive)
            {
                _logger.Warn("Thread is running. It cannot start again.");
                return;
            }

            _logger.Trace("Start a new update thread.");
            thread.Start();
        }

        /// <summary>
        /// Both threads start together on the first Enqueue; later calls find them alive and only
        /// log a warning.
        /// </summary>
        private void StartConsumeTask()
        {
            try
            {
                StartThreadIfNeeded(DownloadThread);
                StartThreadIfNeeded(InstallThread);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Maps failures to error codes instead of throwing, and also stores the code on the task.
        /// A web timeout maps to ConnectionTimeOut; any other web error maps to
        /// UnableToConnectToTheInternet.
        /// </summary>
        private UpdateErrorCode Download(IUpdatable updateTask)
        {
            var errorCode = UpdateErrorCode.NoError;

            try
            {
                updateTask.Download();
            }
            catch (OperationCanceledException ex)
            {
                _logger.Warn(ex, "[Download] User cancelled");
                errorCode = UpdateErrorCode.Cancelled;
                updateTask.SetUpdateFailed(errorCode);
            }
            catch (WebException ex)
            {
                _logger.Error(ex, "[Download] Update failed with Web exception");
                // Example: a WebException with Status Timeout yields ConnectionTimeOut, while a
                // name resolution failure yields UnableToConnectToTheInternet.
                errorCode = ex.Status == WebExceptionStatus.Timeout ? UpdateErrorCode.ConnectionTimeOut : UpdateErrorCode.UnableToConnectToTheInternet;
                updateTask.SetUpdateFailed(errorCode);
            }
            catch (System.Exception ex)
            {
                _logger.Error(ex, "[Download] Update failed with unexpected exception");
                errorCode = UpdateErrorCode.UnknownError;
                updateTask.SetUpdateFailed(errorCode);
            }

            return errorCode;
        }

        private void InitializeInstallQueue() => InstallQueue = new Queue<IUpdatable>();

        private void InitializeDownloadQueue()
        {
            DownloadQueue = new Dictionary<int, Queue<IUpdatable>>();

            for (int i = 0; i < _priorityLevels; i++)
            {
                DownloadQueue[i] = new Queue<IUpdatable>();
            }

            _logger.Trace($"Initialized priority queue with {DownloadQueue.Count} levels: {string.Join(", ", DownloadQueue.Keys)}");
        }

        private void InitializeThread()
        {
            DownloadThread = new Thread(MonitorDownloadQueue);
            InstallThread = new Thread(MonitorInstallQueue);

            _logger.Trace("Consumer thread initialization done.");
        }

        /// <summary>
        /// Polls about every millisecond until cancellation. A new semaphore is created when the
        /// thread starts. It is left undisposed when the loop ends, because Dispose releases it
        /// after the cancellation that ends the loop.
        /// </summary>
        private void MonitorDownloadQueue()
        {
            try
            {
                _downloadSemaphore = new SemaphoreSlim(_maxDownloadTask);

                while (true)
                {
                    if (_cts.IsCancellationRequested)
                        break;

                    DequeueDownloadTaskThenExecute();
                    // Sleeping 1 ms between polls keeps the loop from spinning at full speed when
                    // the queues are empty.
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private void MonitorInstallQueue()
        {
            try
            {
                _installSemaphore = new SemaphoreSlim(_maxInstallTask);

                while (true)
                {
                    if (_cts.IsCancellationRequested)
                        break;

                    DequeueInstallTaskThenExecute();
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Only tasks still waiting in a download queue count; a task with the same ProductCode
        /// that is downloading or awaiting install does not.
        /// </summary>
        private IEnumerable<IUpdatable> FindDuplicatedTask(IUpdatable task)
            => DownloadQueue.SelectMany(pair => pair.Value.Where(x => x.ProductCode == task.ProductCode));

        private void EnqueueNewTask(IUpdatable task)
        {
            DownloadQueue[task.Priority].Enqueue(task);
            // The install stage lowers this count once per dequeued install, whatever the
            // outcome; the download stage lowers it for a task that never gets there.
            Interlocked.Increment(ref _totalInstallTaskCount);
            _logger.Info($"Enqueue {task} to [{task.Priority}] queue.");
        }

        private void IgnoreDuplicatedTask(IEnumerable<IUpdatable> sameProduct)
        {
            // Logs the already queued task rather than the rejected one, together with its level.
            var task = sameProduct.First();
            _logger.Info($"Ignore {task} because it has already enqueued in [{task.Priority}] queue.");
        }

        private void EnqueueNotDuplicatedTasks(Queue<IUpdatable> tasks)
        {
            foreach (var task in tasks)
            {
                // Each task is checked after the earlier ones in the batch are queued, so of two
                // tasks with one ProductCode in a batch, only the first is kept.
                var sameProduct = FindDuplicatedTask(task);

                if (sameProduct.Any())
                {
                    IgnoreDuplicatedTask(sameProduct);
                }
                else
                {
                    EnqueueNewTask(task);
                }
            }
        }

        /// <summary>
        /// Example: a Priority 2 task waits while any Priority 0 or 1 task sits in the install
        /// queue, is downloading, or waits in DownloadQueue[0] or [1]. Tasks of equal or less
        /// urgency never hold it back.
        /// </summary>
        private bool CanInstallNow(IUpdatable updateTask)
        {
            var canInstall = false;
            // A lower Priority number means more urgent.
            // Locked, as the download stage may add to the queue meanwhile.
            bool higherPriorityInstalling;
            lock (_installQueueLock)
            {
                higherPriorityInstalling = InstallQueue.Where(x => x.Priority < updateTask.Priority).Any();
            }

            // Can update while it is downloading small priority task
            var higherPriorityDownloading = Downloading.Where(x => x.Priority < updateTask.Priority).Any();

            if (!higherPriorityInstalling && !higherPriorityDownloading)
            {
                var hasHigherPriorityDownloadTask = false;
                for (int i = 0; i < updateTask.Priority; i++)
                {
                    if (DownloadQueue[i].Count > 0)
                    {
                        hasHigherPriorityDownloadTask = true;
                        break;
                    }
                }

                // Reached only when nothing more urgent is queued for install or downloading; at
                // that point a more urgent waiting download decides.
                canInstall = !hasHigherPriorityDownloadTask;
            }
            return canInstall;
        }
        #endregion
    }
}
