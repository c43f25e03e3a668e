using System.Collections.Generic;

namespace Sap.Data.Hana
{
    /// <summary>
    /// The errors the server reported for one failed call, in the order it reported them.
    /// </summary>
    public sealed class HanaErrorCollection
    {
        private readonly List<HanaError> _errors = new List<HanaError>();

        internal void Add(HanaError error)
        {
            _errors.Add(error);
        }

        public int Count
        {
            get { return _errors.Count; }
        }

        public HanaError this[int index]
        {
            get { return _errors[index]; }
        }
    }
}
