/*
 * Update lifecycle states set through IUpdatable.SetUpdateState, numbered 0 to 7.
 */
namespace VALTELOR.Kernel.Enumeration
{
    public enum UpdateState
    {
        Idle = 0,
        ReadyToDownload = 1,
        Downloading = 2,
        ReadyToInstall = 3,
        Installing = 4,
        Finished = 5,
        Unfinished = 6,
        Failed = 7
    }
}
