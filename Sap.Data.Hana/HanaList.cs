using System.Collections;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The list behind a parameter collection.
    /// </summary>
    internal class HanaList : ArrayList
    {
        internal HanaList()
        {
        }

        /// <summary>
        /// The increment is not needed by ArrayList, which doubles its capacity as it grows.
        /// </summary>
        internal HanaList(int initialCapacity, int increment) : base(initialCapacity)
        {
        }
    }
}
