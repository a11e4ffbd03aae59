namespace VALTELOR.Enumeration
{
    /// <summary>Applicatable page type</summary>
    public enum PageType
    {
        /// <summary>Model will be detected here</summary>
        ModelDetectionPage = 0,

        /// <summary>User will select the interests updates here</summary>
        SelectionPage = 1,

        /// <summary>Installing will take palce here</summary>
        InstallingPage = 2,

        /// <summary>Installation and (or) updating complete here</summary>
        InstallationCompletePage = 3
    }
}
