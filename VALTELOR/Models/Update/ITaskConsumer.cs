/*
 * Consumes IUpdatable tasks, queued one at a time or as a batch, and raises events when a download
 * is added or done, and when an update is done, canceled or fails.
 */
using System;
using System.Collections.Generic;

namespace VALTELOR.Models.Update
{
    public interface ITaskConsumer : IDisposable
    {
        // Events
        event Action<IUpdatable> UpdateDone;
        event Action<IUpdatable> DownloadAdded;
        event Action<IUpdatable> DownloadDone;
        event Action<IUpdatable> UpdateCanceled;
        event Action<IUpdatable> UpdateError;

        bool IsAlive { get; }

        bool IsFinished { get; }

        void Enqueue(IUpdatable task);

        void Enqueue(Queue<IUpdatable> tasks);
    }
}
