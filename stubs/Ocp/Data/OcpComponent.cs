// Replaces the maker's OCP library (Ixdalin.CAP.OCP.Data) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP.Data
{
    /// <summary>
    /// The number of a component of a device that takes a firmware image
    /// </summary>
    public enum OcpComponent : byte
    {
    }
}
