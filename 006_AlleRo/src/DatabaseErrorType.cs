/*
 * Flag values naming database error kinds; the all-flag is -1, setting every bit.
 */
using System;

namespace AlleRo
{
    [Flags]
    public enum DatabaseErrorType
    {
        DatabaseErrorTypeCorruptedPasswords = 0x1,
        DatabaseErrorTypeAll = -1
    }
}
