/*
 * Base for detailed info, holding the handle of the owning element.
 */
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class DetailedInfo
    {
        public Handle OwnerID { get; set; }
    }
}
