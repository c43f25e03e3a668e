/*
 * Tracks the last character position, -1 when none, and whether that character was a high
 * surrogate; Init restores this starting state.
 */
using System;

namespace Sap.Data.Hana
{
    internal class GetCharsInfo
    {
        public Int64 LastCharPosition;
        public Boolean LastCharIsHighSurrogate;

        public GetCharsInfo()
        {
            Init();
        }

        public void Init()
        {
            LastCharPosition = -1;
            LastCharIsHighSurrogate = false;
        }
    }
}
