/*
 * Bit flags that combine with |; All sets read, insert and delete, and no member uses 0x1.
 */
using System;

namespace SQLiteNetExtensions.Attributes {

    [Flags]
    public enum CascadeOperation {
        None = 0x0,
        CascadeRead = 0x2,
        CascadeInsert = 0x4,
        CascadeDelete = 0x8,
        All = CascadeRead | CascadeInsert | CascadeDelete
    }
}
