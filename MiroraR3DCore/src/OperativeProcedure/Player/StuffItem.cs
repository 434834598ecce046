/*
 * One stuff entry carrying inherited global info plus element type, action object type, an amount
 * and a list of asset strings.
 */
using System.Collections.Generic;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Resource.OperativeProcedureObject;

namespace Mirora.R3D.Core.OperativeProcedure.Player
{
    public class StuffItem : GlobalInfo
    {
        public ElementType ItemType { get; set; }

        public ActionObjectType Type { get; set; }

        public int Amount { get; set; }

        public IList<string> Assets { get; set; }
    }
}
