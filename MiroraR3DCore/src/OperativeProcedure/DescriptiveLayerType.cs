/*
 * Bit flags naming kinds of descriptive layer, combinable with bitwise OR.
 */
using System;

namespace Mirora.R3D.Core.OperativeProcedure
{
    [Flags]
    public enum DescriptiveLayerType : short
    {
        None = 0,
        Textual = 1,
        Audio = 2,
        Video = 4,
        Image = 8,
        Animation3D = 16,
        Document = 32,
        Condition = 64,
        Metadata = 128,
        Informations = 256,
        /// <summary>
        /// As a short, -1 has every bit set, so All contains each kind.
        /// </summary>
        All = -1,
    }
}
