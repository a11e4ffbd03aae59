namespace VALTELOR.Kernel.Enumeration
{
    /// <summary>
    /// The following describes the naming convention for the ModelName attribute.
    /// Desktop = "DT_" + ProductFamily Code
    /// All-in-One = "AIO_" + ProductFamily Code
    /// NX = "NX_" + ProductFamily Code
    /// </summary>
    public enum ModelType
    {
        /// <summary>
        /// Unknown comes first, so default(ModelType) is Unknown.
        /// </summary>
        Unknown, NX, DT, AIO
    }
}
