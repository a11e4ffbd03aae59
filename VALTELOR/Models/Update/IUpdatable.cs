/*
 * One downloadable, installable update. It carries identity, version and size data, offers
 * download, validate, pause, resume, install and cancel actions, and lets state and failure code
 * be set through its two setters.
 */
using VALTELOR.Kernel.Enumeration;

namespace VALTELOR.Models.Update
{
    public interface IUpdatable
    {
        string Name { get; }

        string PackageDownloadLink { get; }

        int Priority { get; }

        string Version { get; }

        string ProductCode { get; }

        bool IsCanceled { get; }

        double FileSize { get; }

        UpdateErrorCode ErrorCode { get; }

        void Download();

        bool Validate();

        void Pause();

        void Resume();

        void Install();

        void CancelDownload();

        void SetUpdateFailed(UpdateErrorCode errorCode);

        void SetUpdateState(UpdateState updateState);
    }
}
