/*
 * Reads a comma-separated file as a header line followed by data rows, and turns it into a format
 * estimate, a row count or batches of parsed rows. Rows re-reads the file lazily on every call and
 * splits each line on commas with no quoting. EstimateFormat transposes sample rows into columns
 * for Inference.estimateFormat. Parse then uses that registration's names, types and id, time and
 * location fields to build ParsedDataRow values, which it hands to onRowsReady in batches, and
 * reports bad lines through onParseError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Lantedor.Geometry;
using Lantedor.Platform.Parsers.Interfaces;

namespace Lantedor.Platform.Parsers.Csv
{
    /// <summary>
    /// A settable holder for a format: EstimateFormat sets FileType and FieldNames, and
    /// Inference.estimateFormat fills in the types and the id, time and location fields.
    /// </summary>
    public class CsvRegistration : IDataRegistration
    {
        public string FileType { get; set; }
        public string[] FieldNames { get; set; }
        public Type[] FieldTypes { get; set; }
        public string IdField { get; set; }
        public string TimeField { get; set; }
        public string[] LocationFields { get; set; }
        public int[] OriginalColumnMapping { get; set; }
    }

    /// <summary>
    /// Comma-separated values: a header of field names, then one row a line, with no quoting.
    /// </summary>
    [SupportedParseFileType(".csv", DisplayName = "CSV", DisplayNameCode = ParserNameKey.Csv)]
    public class CsvParser : IParser
    {
        /// <summary>
        /// Reopened by every call of Rows, and passed to Formatting.parseToSerializedType, which
        /// resolves file-valued cells next to this file.
        /// </summary>
        readonly string fileName;

        public CsvParser(string fileName) => this.fileName = fileName;

        /// <summary>
        /// Split keeps empty fields, so "a,,b" gives three fields, and a comma inside quotes still
        /// splits the field.
        /// </summary>
        IEnumerable<string[]> Rows() => File.ReadLines(fileName).Select(line => line.Split(','));

        public IDataRegistration EstimateFormat(int? numRows)
        {
            var header = Rows().First();
            // Rows whose field count differs from the header's are dropped from the sample, so the
            // transpose below never indexes past a row; a null numRows samples every row.
            var rows = Rows().Skip(1).Take(numRows ?? int.MaxValue).Where(row => row.Length == header.Length).ToArray();
            // Transposes rows into columns: the rows [a,1] and [b,2] become the columns [a,b] and
            // [1,2].
            var columns = header.Select((name, i) => rows.Select(row => row[i]).ToArray()).ToArray();
            return Inference.estimateFormat(new CsvRegistration { FileType = ".csv", FieldNames = header }, columns);
        }

        /// <summary>
        /// The header is not counted, but blank lines are, since each one splits into a single
        /// empty field.
        /// </summary>
        public long GetRowCount(CancellationToken cancellation) => Rows().Skip(1).LongCount();

        public void Parse(IDataRegistration registration, int skip, int batchSize, Action<IEnumerable<ParsedDataRow>> onRowsReady, Action<ParseError> onParseError, IKeyDeduplicationManager keyDeduplication, CancellationToken cancellation)
        {
            var names = registration.FieldNames;
            var location = registration.LocationFields;
            var others = Enumerable.Range(0, names.Length)
                .Where(i => names[i] != registration.IdField && names[i] != registration.TimeField && !location.Contains(names[i]))
                .ToArray();
            var batch = new List<ParsedDataRow>();
            var line = 1 + skip;
            foreach (var fields in Rows().Skip(1 + skip))
            {
                cancellation.ThrowIfCancellationRequested();
                line++;
                if (fields.Length != names.Length)
                {
                    onParseError(new ParseError($"Line {line} has {fields.Length} fields, the header {names.Length}", 400));
                    continue;
                }
                // Looks a field up by name, taking the first match; a name missing from the header
                // gives index -1, and the resulting exception turns into a parse error below.
                string Value(string name) => fields[Array.IndexOf(names, name)];
                try
                {
                    // Any failing part (time, coordinates, a typed field) drops the whole row.
                    // Times with no zone are read as local and converted to UTC, and coordinates
                    // use the invariant culture.
                    batch.Add(new ParsedDataRow
                    {
                        Id = registration.IdField == "" ? null : Value(registration.IdField),
                        Time = registration.TimeField == "" ? (DateTime?)null : DateTime.Parse(Value(registration.TimeField)).ToUniversalTime(),
                        Location = location.Length == 2
                            ? new Coordinate { Latitude = double.Parse(Value(location[0]), CultureInfo.InvariantCulture), Longitude = double.Parse(Value(location[1]), CultureInfo.InvariantCulture) }
                            : null,
                        OtherFields = others.ToDictionary(i => names[i], i => Formatting.parseToSerializedType(fileName, registration.FieldTypes[i], fields[i])),
                    });
                }
                catch (Exception e)
                {
                    onParseError(new ParseError($"Line {line}: {e.Message}", 400));
                    continue;
                }
                // A new list is started rather than clearing this one, so the receiver may keep
                // the batch; with a batchSize of 0 or less, every row arrives in the final call.
                if (batch.Count == batchSize)
                {
                    onRowsReady(batch);
                    batch = new List<ParsedDataRow>();
                }
            }
            // Sends the partial last batch; an input with no good rows never calls onRowsReady.
            if (batch.Count > 0)
            {
                onRowsReady(batch);
            }
        }
    }
}
