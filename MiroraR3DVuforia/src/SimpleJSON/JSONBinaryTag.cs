/*
 * Numbers JSON node kinds from 1 to 7, so no named tag has the value 0.
 */
using System;

namespace SimpleJSON
{
    // ------------------------------ JSON UTILITIES ----------------------------

    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
