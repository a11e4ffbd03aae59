/*
 * Runs an action through a dispatcher and reports the outcome as a bool.
 */
using System;

namespace VALTELOR.Models.Interfaces
{
    public interface IDispatcherController
    {
        bool Dispatch(Action action);
    }
}
