/*
 * Names seventeen layout numbers, 0 through 16, as compile-time int constants, so callers pass and
 * compare plain ints rather than a dedicated type.
 */
namespace Assets.Scripts.TelraVel
{
    /// <summary>
    /// The struct holds only constants, which C# reads through the type name and never through an
    /// instance.
    /// </summary>
    public struct DrawLayout
    {
        //           UP----------------RIGHT
        //           |
        //           |
        //           |
        //           |
        //           |
        //            --------------------
        //           LEFT    DOWN    DOUBLE DOWN

        // ------AR2 layouts-----------
        public const int LAYOUT_0 = 0;
        /// <summary>
        /// Each value equals its suffix; nothing here maps a number to the positions sketched
        /// above.
        /// </summary>
        public const int LAYOUT_1 = 1;
        public const int LAYOUT_2 = 2;
        public const int LAYOUT_3 = 3;
        public const int LAYOUT_4 = 4;
        public const int LAYOUT_5 = 5;
        public const int LAYOUT_6 = 6;
        public const int LAYOUT_7 = 7;
        public const int LAYOUT_8 = 8;
        public const int LAYOUT_9 = 9;
        public const int LAYOUT_10 = 10;
        public const int LAYOUT_11 = 11;
        public const int LAYOUT_12 = 12;
        public const int LAYOUT_13 = 13;
        public const int LAYOUT_14 = 14;
        public const int LAYOUT_15 = 15;
        public const int LAYOUT_16 = 16;
    }
}
