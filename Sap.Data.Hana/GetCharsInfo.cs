/*
 * Holds a position and a surrogate flag, set to -1 and false by Init, which the constructor also
 * calls.
 */
namespace Sap.Data.Hana
{
    internal class GetCharsInfo
    {
        public long LastCharPosition;
        public bool LastCharIsHighSurrogate;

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
