/*
 * Tag values from 1 to 7 naming a node's kind: array, class, or a typed value.
 */
using System;

namespace SimpleJSON {
    public enum JSONBinaryTag {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
