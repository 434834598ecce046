/*
 * A plain data holder that reports an edge weight change: the source and target handles of the
 * edge, plus its weight before and after the change.
 */
using Mirora.R3D.Common;


namespace Mirora.R3D.Core.OperativeProcedure
{
    public class SwapEdgeWeightResult
    {
        #region Properties

        public Handle Source
        {
            get;
            set;
        }

        public Handle Target
        {
            get;
            set;
        }

        public double OldValue
        {
            get;
            set;
        }
        public double NewValue
        {
            get;
            set;
        }

        #endregion Properties
    }
}
