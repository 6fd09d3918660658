/*
 * Defines the data passed from file parsers toward ingestion: an attribute that a parser class
 * carries once per file extension, a value key built from that attribute, a parse error with a
 * numeric status, parsed rows, and a request that bundles rows with a data type and an operation.
 * SupportedParseFileTypeAttribute.GetKey copies the attribute's extension, display name and dialog
 * type into a FileDialogKey, whose equality, hashing and ordering all use those three fields. The
 * remaining types are plain holders whose public properties read and write internal fields.
 */
namespace Lantedor.Platform.Parsers.Interfaces {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Net;
  using System.Runtime.Serialization;
  using Lantedor.Geometry;
  using Microsoft.FSharp.Core;

  /// <summary>
  /// Outside its assembly the three fields can be set only through the constructor; a default
  /// instance has null strings and dialog kind 0.
  /// </summary>
  [Serializable]
  [CompilationMapping(SourceConstructFlags.RecordType)]
  public struct FileDialogKey :
    IEquatable<FileDialogKey>,
    IStructuralEquatable,
    IComparable<FileDialogKey>,
    IComparable,
    IStructuralComparable {
    public FileDialogKey(String extension, String displayName, SelectParserDialog dialogType) {
      this.FileExtension = extension;
      this.DisplayLabel = displayName;
      this.DialogKind = dialogType;
    }

    [CompilationMapping(SourceConstructFlags.Field, 0)]
    public String Extension => this.FileExtension;

    [CompilationMapping(SourceConstructFlags.Field, 1)]
    public String DisplayName => this.DisplayLabel;

    [CompilationMapping(SourceConstructFlags.Field, 2)]
    public SelectParserDialog DialogType => this.DialogKind;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal String FileExtension;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal String DisplayLabel;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal SelectParserDialog DialogKind;

    /// <summary>
    /// Uses the F# "%+A" structured format, so the output lists the record's field names with their
    /// values.
    /// </summary>
    public override String ToString()
      => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<FileDialogKey, String>>(new PrintfFormat<FSharpFunc<FileDialogKey, String>, Unit, String, String, FileDialogKey>("%+A")).Invoke(this);

    /// <summary>
    /// Orders by extension, then display name, both compared ordinally, then by the numeric dialog
    /// kind; for example "csv" against "kml" returns a negative value at the first step and never
    /// looks at the other fields.
    /// </summary>
    public Int32 CompareTo(FileDialogKey obj) {
      var extensionOrder = String.CompareOrdinal(this.FileExtension, obj.FileExtension);
      if (extensionOrder < 0) {
        return extensionOrder;
      }

      if (extensionOrder > 0) {
        return extensionOrder;
      }

      var displayNameOrder = String.CompareOrdinal(this.DisplayLabel, obj.DisplayLabel);
      if (displayNameOrder < 0) {
        return displayNameOrder;
      }

      if (displayNameOrder > 0) {
        return displayNameOrder;
      }

      if (this.DialogKind < obj.DialogKind) {
        return -1;
      }

      return this.DialogKind > obj.DialogKind ? 1 : 0;
    }

    /// <summary>
    /// Unboxing throws if obj is null or not a boxed FileDialogKey.
    /// </summary>
    public Int32 CompareTo(Object obj) => this.CompareTo((FileDialogKey)obj);

    /// <summary>
    /// Ignores comp and applies the same three-step order as the typed overload.
    /// </summary>
    public Int32 CompareTo(Object obj, IComparer comp) {
      var v = (FileDialogKey)obj;

      var extensionOrder = String.CompareOrdinal(this.FileExtension, v.FileExtension);
      if (extensionOrder < 0) {
        return extensionOrder;
      }

      if (extensionOrder > 0) {
        return extensionOrder;
      }
      var displayNameOrder = String.CompareOrdinal(this.DisplayLabel, v.DisplayLabel);
      if (displayNameOrder < 0) {
        return displayNameOrder;
      }

      if (displayNameOrder > 0) {
        return displayNameOrder;
      }

      if (this.DialogKind < v.DialogKind) {
        return -1;
      }

      return this.DialogKind > v.DialogKind ? 1 : 0;
    }

    /// <summary>
    /// Folds the fields in the order dialog kind, display name, extension, each step adding the
    /// constant, the field's hash and shifted copies of the running value; a null string adds 0.
    /// With dialog kind 0 the first step gives -1640531527.
    /// </summary>
    public Int32 GetHashCode(IEqualityComparer comp) {
      var hash = 0;
      hash = -1640531527 + ((Int32)this.DialogKind + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + ((this.DisplayLabel == null ? 0 : this.DisplayLabel.GetHashCode()) + ((hash << 6) + (hash >> 2)));
      hash = -1640531527 + ((this.FileExtension == null ? 0 : this.FileExtension.GetHashCode()) + ((hash << 6) + (hash >> 2)));
      return hash;
    }

    /// <summary>
    /// The overload does not consult its comparer, so both hash methods return the same value,
    /// which agrees with Equals because equal keys have ordinally equal strings.
    /// </summary>
    public override Int32 GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

    /// <summary>
    /// Returns false for any other type or null, then compares with ordinal string equality, where
    /// two null strings count as equal; comp is not consulted.
    /// </summary>
    public Boolean Equals(Object obj, IEqualityComparer comp) {
      if (!LanguagePrimitives.IntrinsicFunctions.TypeTestGeneric<FileDialogKey>(obj)) {
        return false;
      }

      var v = (FileDialogKey)obj;

      if (String.Equals(this.FileExtension, v.FileExtension)) {
        if (String.Equals(this.DisplayLabel, v.DisplayLabel)) {
          return this.DialogKind == v.DialogKind;
        }

        return false;
      }

      return false;
    }

    public Boolean Equals(FileDialogKey obj) {
      if (String.Equals(this.FileExtension, obj.FileExtension)) {
        if (String.Equals(this.DisplayLabel, obj.DisplayLabel)) {
          return this.DialogKind == obj.DialogKind;
        }

        return false;
      }

      return false;
    }

    /// <summary>
    /// The type test runs before unboxing, so null or another type gives false instead of throwing.
    /// </summary>
    public override Boolean Equals(Object obj) {
      return obj is FileDialogKey && this.Equals((FileDialogKey)obj);
    }
  }

  /// <summary>
  /// AllowMultiple lets one parser class declare several extensions, one attribute each.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
  [Serializable]
  public class SupportedParseFileTypeAttribute : Attribute {
    public SupportedParseFileTypeAttribute(String extension) {
      this.formattedExtension = extension;
    }

    public String Extension => this.formattedExtension;

    internal String displayName;

    internal String formattedExtension;

    internal ParserNameKey NameKey;

    internal SelectParserDialog DialogSelection;

    public String DisplayName {
      get => this.displayName;
      set => this.displayName = value;
    }

    public ParserNameKey DisplayNameCode {
      get => this.NameKey;
      set => this.NameKey = value;
    }

    public SelectParserDialog DialogType {
      get => this.DialogSelection;
      set => this.DialogSelection = value;
    }

    /// <summary>
    /// Uses the raw display name, so two attributes that differ only in DisplayNameCode give equal
    /// keys.
    /// </summary>
    public FileDialogKey GetKey() => new FileDialogKey(this.formattedExtension, this.displayName, this.DialogSelection);

    /// <summary>
    /// A NameKey of None falls back to the stored display name, which stays null if it was never
    /// set; any other key is passed to the caller's formatter.
    /// </summary>
    public String FormatDisplayName(Func<ParserNameKey, String> formatter) {
      if (this.NameKey == ParserNameKey.None) {
        return this.displayName;
      }

      return formatter(this.NameKey);
    }
  }

  [Serializable]
  public sealed class ParseError {
    public ParseError(String message, Int32 statusCode) {
      this.message = message;
      this.statusCode = statusCode;
    }

    internal String message;

    public Int32 StatusCode => this.statusCode;

    public String Message => this.message;

    internal Int32 statusCode;

    /// <summary>
    /// The enum cast accepts any integer, so a code with no named member still converts.
    /// </summary>
    public HttpStatusCode HttpStatusCode => (HttpStatusCode)this.statusCode;
  }

  /// <summary>
  /// Only the properties carry DataMember, so data contract serialization reads and writes the row
  /// through them.
  /// </summary>
  [DataContract]
  [Serializable]
  public sealed class ParsedDataRow {
    [DataMember]
    public String Id {
      get => this.RowId;
      set => this.RowId = value;
    }

    [DataMember]
    public System.Nullable<DateTime> Time {
      get => this.RowTime;
      set => this.RowTime = value;
    }

    [DataMember]
    public Coordinate Location {
      get => this.RowLocation;
      set => this.RowLocation = value;
    }

    /// <summary>
    /// Stays null until assigned; nothing here creates the dictionary.
    /// </summary>
    [DataMember]
    public Dictionary<String, String> OtherFields {
      get => this.OtherValues;
      set => this.OtherValues = value;
    }

    internal String RowId;

    internal System.Nullable<
      DateTime
    > RowTime;

    internal Coordinate RowLocation;

    internal Dictionary<
      String,
      String
    > OtherValues;
  }
}

namespace Lantedor.Platform.Correlation.Requests.Ingestion {
  using System;
  using System.Collections.Generic;
  using System.Runtime.Serialization;
  using Lantedor.Platform.Parsers.Interfaces;

  /// <summary>
  /// What an ingestion request does to the stored rows.
  /// </summary>
  [Serializable]
  public enum IngestionOperationType {
    /// <summary>
    /// Explicit values fix the numeric form of each operation.
    /// </summary>
    Insert = 0,
    Update = 1,
    Delete = 2,
  }

  /// <summary>
  /// DataRows has no initial list, so it is null until a caller assigns one.
  /// </summary>
  [DataContract]
  [Serializable]
  public sealed class IngestDataRequest {
    [DataMember]
    public Guid DataType {
      get => this.DataTypeId;
      set => this.DataTypeId = value;
    }

    [DataMember]
    public List<ParsedDataRow> DataRows {
      get => this.DataRowList;
      set => this.DataRowList = value;
    }

    [DataMember]
    public IngestionOperationType OperationType {
      get => this.OperationKind;
      set => this.OperationKind = value;
    }

    internal Guid DataTypeId;

    internal List<ParsedDataRow> DataRowList;

    internal IngestionOperationType OperationKind;
  }
}
