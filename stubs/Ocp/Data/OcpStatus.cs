// Replaces the maker's OCP library (Ixdalin.CAP.OCP.Data) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP.Data
{
    /// <summary>
    /// The status with which a device answers a command
    /// </summary>
    public enum OcpStatus : byte
    {
        STATUS_SUCCESS = 0,
        STATUS_DEVICE_ERROR = 2,
        STATUS_PARAMETER_ERROR = 6,
        STATUS_PROCESSING_FAILED = 10,
        STATUS_BAD_METHOD = 11
    }
}
