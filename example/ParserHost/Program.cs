/*
 * Loads the parser plug-in assemblies and prints each parser key it finds. It then picks the
 * parser whose key extension matches the input file's extension and builds it from the path. It
 * prints the estimated format and the row count, then parses the file, printing each batch of rows
 * through one callback and each error through another.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Lantedor.Platform.Parsers.Interfaces;

namespace ParserHost
{
    /// <summary>
    /// Finds the parser plug-ins beside the library, and drives the one for the file named on the command line.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // Only the Csv key gets a display name from this lambda; every other key gets null.
            var parsers = Reflection.GetParserTypesList(Reflection.LoadParserAssemblies(), key => key == ParserNameKey.Csv ? "Comma-separated values" : null);
            foreach (var key in parsers.Keys)
            {
                Console.WriteLine("Parser: " + key);
            }
            var extension = Path.GetExtension(args[0]);
            // When no key matches, FirstOrDefault yields a default pair whose Value is null. When
            // several keys match, the first in enumeration order wins. Because the comparison
            // ignores case, ".CSV" matches ".csv".
            var build = parsers.FirstOrDefault(entry => string.Equals(entry.Key.Extension, extension, StringComparison.OrdinalIgnoreCase)).Value;
            if (build == null)
            {
                Console.WriteLine($"No parser for {extension} files.");
                return 1;
            }
            var parser = build(args[0]);
            var format = parser.EstimateFormat(100);
            // Zip stops at the shorter list, so unpaired names or types are not printed.
            Console.WriteLine("Fields: " + string.Join(", ", format.FieldNames.Zip(format.FieldTypes, (name, type) => $"{name} ({type.Name})")));
            Console.WriteLine($"Id field: '{format.IdField}', time field: '{format.TimeField}', location fields: [{string.Join(", ", format.LocationFields)}]");
            Console.WriteLine($"Rows: {parser.GetRowCount(CancellationToken.None)}");
            parser.Parse(
                format, 0, 2,
                rows =>
                {
                    Console.WriteLine("Batch:");
                    foreach (var row in rows)
                    {
                        // Rows without a location print no coordinates.
                        var at = row.Location == null ? "" : $" at ({row.Location.Latitude}, {row.Location.Longitude})";
                        Console.WriteLine($"  {row.Id} {row.Time:u}{at}: {string.Join(", ", row.OtherFields.Select(f => f.Key + "=" + f.Value))}");
                    }
                },
                error => Console.WriteLine($"Error {error.StatusCode}: {error.Message}"),
                null,
                CancellationToken.None);
            // The exit code is 0 once Parse returns, even if the error callback ran.
            return 0;
        }
    }
}
