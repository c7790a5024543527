namespace Ixdalin.Omneo.FirmwareUploadTool.Upload
{
    /// <summary>
    /// The status of a firmware image upload
    /// </summary>
    public enum FirmwareUploadStatus
    {
        Connecting,
        Successful,
        Failed
    }
}
