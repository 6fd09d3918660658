/*
 * Converts raw column text into the string form stored for a target type: date-times become UTC
 * tick counts, referenced files become Base64 content, GUID-valued entity fields are normalized,
 * and any other type passes the text through unchanged. Failures are raised as exceptions through
 * F#'s failwithf-style formatting rather than returned as values.
 */
namespace Lantedor.Platform.Parsers.Interfaces
{
    using System;
    using System.IO;
    using global::Lantedor.Synergis.Common.XmlBusinessObjects.Correlation.Ingestion;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Formats values from sources into the correct format.
    /// </summary>
    public static class Formatting
    {
        /// <summary>
        /// Size limit in bytes (204,800). A file must be strictly smaller than this, so a file of
        /// exactly 200 KB is rejected.
        /// </summary>
        public const long maxFileSize = 200L * 1024L;

        /// <summary>
        /// Returns the file content as Base64. Returns null when raw is blank or the file does not
        /// exist, and throws when the file exists but is too large.
        /// </summary>
        static string ReadFileAsBase64(
            string fileName,
            string raw)
        {
            // A relative raw path is resolved against the directory of fileName, so
            // "C:\in\data.csv" with "img\a.png" gives "C:\in\img\a.png". A null option here is F#
            // None.
            var fileInfo = string.IsNullOrWhiteSpace(raw)
                ? null
                : Path.IsPathRooted(raw)
                    ? FSharpOption<FileInfo>.Some(new FileInfo(raw))
                    : FSharpOption<FileInfo>.Some(
                        new FileInfo(Path.Combine(Path.GetDirectoryName(fileName), raw)));

            if (fileInfo != null
                && fileInfo.Value is var f
                && f.Exists
                && f.Length < maxFileSize)
            {
                return Convert.ToBase64String(File.ReadAllBytes(f.FullName));
            }

            if (fileInfo != null && fileInfo.Value is var g)
            {
                if (g.Exists)
                {
                    // Supplying both numbers to this formatter throws instead of returning a
                    // string. Sizes are truncated by integer division, so a 307,200-byte file
                    // reports "File size (300 Kb) exceeds the allowable maximum (200 Kb)".
                    var failWithSize = PrintfModule.PrintFormatToStringThenFail<
                        FSharpFunc<long, FSharpFunc<long, string>>,
                        string>(
                            new PrintfFormat<
                                FSharpFunc<
                                    long,
                                    FSharpFunc<long, string>>,
                                Unit,
                                string,
                                string,
                                Tuple<long, long>>(
                                    "File size (%d Kb) exceeds the allowable maximum (%d Kb)"));
                    return FSharpFunc<long, long>.InvokeFast(
                        failWithSize,
                        g.Length / 1024L,
                        maxFileSize / 1024L);
                }
            }

            return null;
        }

        public static string parseToSerializedType(
            string fileName,
            Type ty,
            string raw)
        {
            // Date-times are stored as the tick count of the UTC value. The epoch case maps to
            // "0", and any other parse result throws.
            if (ty == typeof(DateTime))
            {
                var dateTime = ParsedType.parse.Invoke(raw);
                return dateTime.IsDateTimeCase
                    ? ((ParsedType.DateTimeCase)dateTime).Item.ToUniversalTime().Ticks.ToString()
                    : dateTime.IsEpochCase
                        ? "0"
                        : PrintfModule.PrintFormatToStringThenFail<string, string>(
                            new PrintfFormat<string, Unit, string, string, Unit>(
                                "Cannot cast column to date-time pattern"));
            }
            else if (ty == typeof(FileBase64BinaryString))
            {
                return ReadFileAsBase64(fileName, raw);
            }
            else if (ty == typeof(EntityField))
            {
                // A parsable GUID is rewritten as 32 uppercase hex digits without hyphens, so
                // 3f2504e0-4f89-11d3-9a0c-0305e82c3301 becomes 3F2504E04F8911D39A0C0305E82C3301.
                // Other text is kept as is.
                return System.Guid.TryParse(raw, out var parsed)
                    ? parsed.ToString("N").ToUpper()
                    : raw;
            }
            else
            {
                return raw;
            }
        }
    }
}
