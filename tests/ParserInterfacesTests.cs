/*
 * Tests the attribute-driven parser discovery, Formatting.parseToSerializedType for each column
 * type, ParsedType parsing, equality and geo points, and FileDialogKey printing, ordering and
 * equality. A DataContractSerializer round trip of IngestDataRequest is tested as well. TestParser
 * exists only to be discovered, so its parsing members throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Lantedor.Geometry;
using Lantedor.Platform.Correlation.Requests.Ingestion;
using Lantedor.Platform.Parsers.Interfaces;
using Lantedor.Synergis.Common.XmlBusinessObjects.Correlation.Ingestion;
using Xunit;

namespace Lantedor.Platform.Parsers.Interfaces.Tests
{
    /// <summary>
    /// The same .tst entry appears twice, and the .raw entry's name code gets only a space from the
    /// test's localizer; the discovery test expects exactly one .tst key and one .raw key, and none
    /// for the empty extension.
    /// </summary>
    [SupportedParseFileType(".tst", DisplayName = "Test file", DisplayNameCode = ParserNameKey.Csv)]
    [SupportedParseFileType(".tst", DisplayName = "Test file", DisplayNameCode = ParserNameKey.Csv)]
    [SupportedParseFileType(".raw", DisplayName = "Raw file", DisplayNameCode = ParserNameKey.Tsv)]
    [SupportedParseFileType("", DisplayName = "No extension")]
    public class TestParser : IParser
    {
        /// <summary>
        /// The discovery test only checks that the factory passes the file name through to this
        /// constructor.
        /// </summary>
        public TestParser(string fileName) => FileName = fileName;

        public string FileName { get; }

        public IDataRegistration EstimateFormat(int? numRows) => throw new NotSupportedException();

        public long GetRowCount(CancellationToken cancellation) => throw new NotSupportedException();

        public void Parse(IDataRegistration registration, int skip, int batchSize, Action<IEnumerable<ParsedDataRow>> onRowsReady, Action<ParseError> onParseError, IKeyDeduplicationManager keyDeduplication, CancellationToken cancellation) => throw new NotSupportedException();
    }

    public class ParserInterfacesTests
    {
        [Fact]
        public void DiscoveryFindsTheParserBesideTheLibraryAndBuildsIt()
        {
            // The loaded set must include the assembly of these tests.
            var assemblies = Reflection.LoadParserAssemblies();
            Assert.Contains(typeof(TestParser).Assembly, assemblies);

            // The localizer maps a name code to text. The result maps a FileDialogKey to a factory
            // that takes a file name and returns a parser.
            var parsers = Reflection.GetParserTypesList(assemblies, key => key == ParserNameKey.Csv ? "CSV (localized)" : " ");

            // The .tst key carries the localized text for the Csv code, while the .raw key keeps
            // its DisplayName "Raw file".
            var csv = new FileDialogKey(".tst", "CSV (localized)", SelectParserDialog.FileBrowser);
            var raw = new FileDialogKey(".raw", "Raw file", SelectParserDialog.FileBrowser);
            Assert.Equal(new[] { raw, csv }, parsers.Keys.OrderBy(k => k));
            var parser = Assert.IsType<TestParser>(parsers[csv]("data.tst"));
            Assert.Equal("data.tst", parser.FileName);

            // An assembly whose attributes fail while they are read is skipped, and the others keep their parsers.
            var calls = 0;
            // calls++ == 0 throws only on the first call, so the first copy of the assembly fails
            // and the second copy still yields the .tst key.
            var afterFailure = Reflection.GetParserTypesList(new List<Assembly> { typeof(TestParser).Assembly, typeof(TestParser).Assembly }, key => calls++ == 0 ? throw new TypeLoadException() : "CSV (localized)");
            Assert.Contains(csv, afterFailure.Keys);
        }

        [Fact]
        public void ParseToSerializedTypeFormatsEachColumnType()
        {
            // A DateTime column becomes the UTC tick count written as decimal text.
            Assert.Equal(
                new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc).Ticks.ToString(),
                Formatting.parseToSerializedType("data.csv", typeof(DateTime), "2020-01-02T03:04:05Z"));
            var notDate = Assert.Throws<Exception>(() => Formatting.parseToSerializedType("data.csv", typeof(DateTime), "soon"));
            Assert.Equal("Cannot cast column to date-time pattern", notDate.Message);

            // File-valued cells are resolved in the data file's folder, so the data file and the
            // binaries share one fresh temporary folder.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var dataFile = Path.Combine(folder, "data.csv");
            File.WriteAllBytes(Path.Combine(folder, "small.bin"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(folder, "large.bin"), new byte[300 * 1024]);
            // The expected text is the base64 of the three bytes written to small.bin.
            Assert.Equal("AQID", Formatting.parseToSerializedType(dataFile, typeof(FileBase64BinaryString), "small.bin"));
            // 300 KB exceeds the 200 Kb limit, so an exception is thrown instead of returning the
            // content.
            var tooLarge = Assert.Throws<Exception>(() => Formatting.parseToSerializedType(dataFile, typeof(FileBase64BinaryString), "large.bin"));
            Assert.Equal("File size (300 Kb) exceeds the allowable maximum (200 Kb)", tooLarge.Message);
            // A file that does not exist gives null rather than an error.
            Assert.Null(Formatting.parseToSerializedType(dataFile, typeof(FileBase64BinaryString), "missing.bin"));

            // A Guid becomes 32 uppercase hex digits without hyphens; text that is not a Guid
            // passes through unchanged.
            Assert.Equal("0F8FAD5BD9CB469FA16570867728950E", Formatting.parseToSerializedType(dataFile, typeof(EntityField), "0f8fad5b-d9cb-469f-a165-70867728950e"));
            Assert.Equal("not-a-guid", Formatting.parseToSerializedType(dataFile, typeof(EntityField), "not-a-guid"));
            // An int column keeps its text, comma included, without parsing it as a number.
            Assert.Equal("4,2", Formatting.parseToSerializedType(dataFile, typeof(int), "4,2"));
        }

        [Fact]
        public void ParseReadsEachKindOfValue()
        {
            Assert.Equal(ParsedType.NewNullableCase(""), ParsedType.parse.Invoke(""));
            Assert.Equal(ParsedType.NewNullableCase("null"), ParsedType.parse.Invoke("null"));
            Assert.Equal(ParsedType.NewIntegerCase(42), ParsedType.parse.Invoke("42"));
            Assert.Equal(ParsedType.NewLongCase(5000000000L), ParsedType.parse.Invoke("5000000000"));
            Assert.Equal(ParsedType.NewFloatCase(1.5), ParsedType.parse.Invoke("1.5"));
            Assert.Equal(ParsedType.NewDateTimeCase(new DateTime(2020, 1, 2)), ParsedType.parse.Invoke("2020-01-02"));
            Assert.Equal(ParsedType.NewBoolCase(true), ParsedType.parse.Invoke("true"));
            Assert.Equal(ParsedType.NewStringCase("hello"), ParsedType.parse.Invoke("hello"));

            // Cases of different tags differ, and are never cast to each other.
            Assert.NotEqual(ParsedType.NewIntegerCase(1), ParsedType.NewLongCase(1L));
            // Goes through IStructuralEquatable so that the comparer overload is tested.
            Assert.False(((System.Collections.IStructuralEquatable)ParsedType.NewStringCase("a")).Equals(ParsedType.NewNullableCase("a"), EqualityComparer<object>.Default));
            Assert.Equal(ParsedType.NewStringCase("a").GetHashCode(), ParsedType.NewStringCase("a").GetHashCode());

            // A JSON object with Latitude and Longitude is parsed into a point; .Value unwraps the
            // F# option.
            var point = InferenceInternal.geoPointTryParse("{ \"Latitude\": 45.5, \"Longitude\": -73.6 }").Value;
            Assert.Equal(45.5, point.Latitude);
            Assert.Equal(-73.6, point.Longitude);
            // Bare numbers are not read as a point, and the None result surfaces as null.
            Assert.Null(InferenceInternal.geoPointTryParse("45.5, -73.6"));
        }

        [Fact]
        public void FileDialogKeyPrintsOrdersAndCompares()
        {
            var csv = new FileDialogKey(".csv", "CSV", SelectParserDialog.FileBrowser);
            Assert.Contains("Extension = \".csv\"", csv.ToString());
            Assert.Contains("DisplayName = \"CSV\"", csv.ToString());

            var ordered = new[]
            {
                new FileDialogKey(".tsv", "A", SelectParserDialog.FileBrowser),
                new FileDialogKey(".csv", "CSV", SelectParserDialog.SqlBrowser),
                csv,
                new FileDialogKey(".csv", "B", SelectParserDialog.FileBrowser),
            }.OrderBy(k => k).Select(k => k.Extension + k.DisplayName + k.DialogType);
            // Keys sort by extension, then display name ("B" before "CSV"), then dialog type, with
            // FileBrowser before SqlBrowser.
            Assert.Equal(new[] { ".csvB" + SelectParserDialog.FileBrowser, ".csvCSV" + SelectParserDialog.FileBrowser, ".csvCSV" + SelectParserDialog.SqlBrowser, ".tsvA" + SelectParserDialog.FileBrowser }, ordered);

            Assert.Equal(new FileDialogKey(".csv", "CSV", SelectParserDialog.FileBrowser), csv);
            Assert.Equal(new FileDialogKey(".csv", "CSV", SelectParserDialog.FileBrowser).GetHashCode(), csv.GetHashCode());
            // Equality is by value, so keys that differ only in dialog type are not equal.
            Assert.NotEqual(new FileDialogKey(".csv", "CSV", SelectParserDialog.SqlBrowser), csv);
        }

        [Fact]
        public void IngestDataRequestRoundTripsThroughDataContractSerializer()
        {
            var request = new IngestDataRequest
            {
                DataType = Guid.NewGuid(),
                OperationType = IngestionOperationType.Update,
                DataRows = new List<ParsedDataRow>
                {
                    new ParsedDataRow
                    {
                        Id = "7",
                        Time = new DateTime(2020, 1, 2, 0, 0, 0, DateTimeKind.Utc),
                        Location = new Coordinate { Latitude = 45.5, Longitude = -73.6 },
                        OtherFields = new Dictionary<string, string> { ["name"] = "x" },
                    },
                },
            };
            var serializer = new DataContractSerializer(typeof(IngestDataRequest));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, request);
            // Rewinds the stream so that ReadObject starts at the written XML rather than at its
            // end.
            stream.Position = 0;

            var back = (IngestDataRequest)serializer.ReadObject(stream);
            Assert.Equal(request.DataType, back.DataType);
            Assert.Equal(IngestionOperationType.Update, back.OperationType);
            var row = Assert.Single(back.DataRows);
            // Compares the Time values directly, so the DateTime must survive the round trip.
            Assert.Equal(("7", request.DataRows[0].Time), (row.Id, row.Time));
            Assert.Equal((45.5, -73.6), (row.Location.Latitude, row.Location.Longitude));
            Assert.Equal("x", row.OtherFields["name"]);
        }
    }
}
