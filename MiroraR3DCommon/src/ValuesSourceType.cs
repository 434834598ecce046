using System.Linq;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// Values model type 
    /// </summary>
    public enum ValuesSourceType
    {
        /// <summary>
        /// Unknown values model
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// The user is writing directly
        /// </summary>
        Manual = 0,

        /// <summary>
        /// Values read from a .txt table/structure on the Settings folder
        /// </summary>
        Setting = 1,

        /// <summary>
        /// Values read from a DataProvider service
        /// </summary>
        DataProvider = 2
    }
}
