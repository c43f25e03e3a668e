namespace Sap.Data.Hana
{
    /// <summary>
    /// Maps a column of the source, by name or ordinal, to a column of the destination table,
    /// by name or ordinal.
    /// </summary>
    public sealed class HanaBulkCopyColumnMapping
    {
        private readonly object _source;
        private readonly object _destination;

        public HanaBulkCopyColumnMapping(int sourceColumnOrdinal, int destinationOrdinal)
        {
            _source = sourceColumnOrdinal;
            _destination = destinationOrdinal;
        }

        public HanaBulkCopyColumnMapping(int sourceColumnOrdinal, string destinationColumn)
        {
            _source = sourceColumnOrdinal;
            _destination = destinationColumn;
        }

        public HanaBulkCopyColumnMapping(string sourceColumn, int destinationOrdinal)
        {
            _source = sourceColumn;
            _destination = destinationOrdinal;
        }

        public HanaBulkCopyColumnMapping(string sourceColumn, string destinationColumn)
        {
            _source = sourceColumn;
            _destination = destinationColumn;
        }

        /// <summary> The source column's name (a string) or ordinal (an int). </summary>
        public object Source
        {
            get { return _source; }
        }

        /// <summary> The destination column's name (a string) or ordinal (an int). </summary>
        public object Destination
        {
            get { return _destination; }
        }

        /// <summary> The destination column's name, or null when it is mapped by ordinal. </summary>
        public string DestinationColumn
        {
            get { return _destination as string; }
        }

        public int DestinationOrdinal
        {
            get { return _destination is int ? (int)_destination : -1; }
        }
    }
}
