using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Threading;




#nullable enable

namespace Lantedor.Platform.Parsers.Interfaces
{
    /// <summary>
    /// Signature of IKeyDeduplicationManager.DuplicateKeyDetected. The event arguments hold oldId
    /// and newId as internal fields, so handlers outside this assembly receive them without members
    /// to read them through.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [Serializable]
    public delegate void DuplicateKeyDetectedDelegate(object sender, DuplicateKeyDetectedEventArgs args);

    /// <summary>
    /// The event argument class for the DuplicateKeyDetected event.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [Serializable]
    public class DuplicateKeyDetectedEventArgs
    {
        /// <summary>
        /// The old Id, this is the Id initially found in the file.
        /// </summary>
        internal object oldId;
        /// <summary>
        /// The new Id. When deduplication is on, this is an Id not encountered in the file
        /// and it's the value saved in the database.
        /// </summary>
        internal object newId;
    }

    /// <summary>
    /// Represents a file format as required by the user.
    /// 
    /// This interface is used to describe arbitrary formats. Not all non-const properties can (or should) 
    /// be changed after the file format estimation phase.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IDataRegistration
    {
        /// <summary>
        /// Gets or sets type of the file.
        /// </summary>
        string FileType { get; set; }
        /// <summary>
        /// Gets or sets an array of field names. Field names must not contain null value. Empty value is allowed.
        /// </summary>
        string[] FieldNames { get; set; }
        /// <summary>
        /// Gets or sets types of the fields with respect to the FieldNames.
        /// </summary>
        System.Type[] FieldTypes { get; set; }
        /// <summary>
        /// Gets or sets the field containing the id. Set to empty string if not defined.
        /// </summary>
        string IdField { get; set; }
        /// <summary>
        /// Gets or sets the field containing the time. Set to empty string if not defined.
        /// </summary>
        string TimeField { get; set; }
        /// <summary>
        /// Gets or sets the field containing the position fields. This contains either zero or two field names.
        /// </summary>
        string[] LocationFields { get; set; }
        /// <summary>
        /// Gets or sets mapping between column indexes (0-based) and original column indexes.
        /// This is required eg. because columns in client and server tables may be in different order
        /// (eg. id is chosen to be the first column in client while not in the file).
        /// </summary>
        int[] OriginalColumnMapping { get; set; }
    }

    /// <summary>
    /// Handles detection and replacement of duplicate keys during parsing.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [Microsoft.FSharp.Core.AllowNullLiteral]
    public interface IKeyDeduplicationManager
    {
        /// <summary>
        /// The DuplicateKeyDetected event.
        /// </summary>
        event DuplicateKeyDetectedDelegate DuplicateKeyDetected;
        /// <summary>
        ///The value may be modified by this method.
        /// </summary>
        bool DeduplicateId(string old, out string newId);
    }

    /// <summary>
    /// Parser of a source of data.
    /// </summary>
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public interface IParser
    {
        /// <summary>
        /// Reads file and estimates the data format.
        /// </summary>
        IDataRegistration EstimateFormat(int? numRows);
        /// <summary>
        /// Reads the original number of rows in the source data. 
        /// </summary>
        long GetRowCount(CancellationToken cancellation);
        /// <summary>
        /// Parses source file.
        /// </summary>
        void Parse(IDataRegistration registration, int skip, int batchSize, Action<System.Collections.Generic.IEnumerable<ParsedDataRow>> onRowsReady, Action<ParseError> onParseError, IKeyDeduplicationManager keyDeduplication, CancellationToken cancellation);
    }

    /// <summary>
    /// Shared key. Must be synchronized with GeoParser server side library.
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum ParserNameKey
    {
        /// <summary>
        /// Not supported type.
        /// </summary>
        None = -1,
        /// <summary>
        /// Csv format.
        /// </summary>
        Csv = 1,
        /// <summary>
        /// Semicolon-separated values.
        /// </summary>
        Ssv = 2,
        /// <summary>
        /// Tab-separated values.
        /// </summary>
        Tsv = 3,
        /// <summary>
        /// GeoJSON format.
        /// </summary>
        GeoJSON = 16,
        /// <summary>
        /// JSON format.
        /// </summary>
        Json = 32,
        /// <summary>
        /// BSON format.
        /// </summary>
        Bson = 33,
        /// <summary>
        /// Google KML format.
        /// </summary>
        Kml = 48,
        /// <summary>
        /// KMZ format (compressed KML).
        /// </summary>
        Kmz = 49,
        /// <summary>
        /// ESRI Shape file format (main).
        /// </summary>
        Shp = 64,
        /// <summary>
        /// ESRI Shape file format (indexes).
        /// </summary>
        Shx = 65,
        /// <summary>
        /// ESRI database file format.
        /// </summary>
        Dbf = 66,
        /// <summary>
        /// Microsoft Excel 2003 and older.
        /// </summary>
        Xls = 80,
        /// <summary>
        /// Microsoft Excel 2007.
        /// </summary>
        Xlsx = 81,
        /// <summary>
        /// GPS Exchange Format (XML).
        /// </summary>
        Gpx = 96,
    }

    /// <summary>
    /// Kind of browser used to select the data source.
    /// </summary>
    [Serializable]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public enum SelectParserDialog
    {
        /// <summary>
        /// File browser.
        /// </summary>
        FileBrowser = 0,
        /// <summary>
        /// SQL database browser.
        /// </summary>
        SqlBrowser = 1,
        /// <summary>
        /// Oracle database browser.
        /// </summary>
        OracleBrowser = 2,
    }
}
