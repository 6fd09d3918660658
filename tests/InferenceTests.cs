/*
 * Checks Inference.estimateFormat directly on hand-built columns. The first case uses names that
 * every primary matcher finds; the second uses fallback names, then a set with no id, time or
 * position fields.
 */
using System;
using Lantedor.Platform.Parsers.Interfaces;
using Xunit;

namespace Lantedor.Platform.Parsers.Interfaces.Tests
{
    public class InferenceTests
    {
        /// <summary>
        /// A minimal settable registration, so inference can be tested without any parser or file.
        /// </summary>
        class Registration : IDataRegistration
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
        /// Each params array is the column for the name at the same position; FileType stays null.
        /// </summary>
        static Registration Estimate(string[] names, params string[][] columns)
            => Inference.estimateFormat(new Registration { FieldNames = names }, columns);

        [Fact]
        public void EstimateFormatSetsTypesAndIdTimeAndLocationFields()
        {
            // Traced: "5000000000" exceeds int, so the column becomes long; "1.5" with "2" becomes
            // double; "true" with an empty cell still becomes bool.
            var spec = Estimate(
                new[] { "id", "count", "ratio", "timestamp", "active", "name", "latitude", "longitude" },
                new[] { "1", "2" },
                new[] { "5000000000", "7" },
                new[] { "1.5", "2" },
                new[] { "2020-01-02T03:04:05", "2020-01-03" },
                new[] { "true", "" },
                new[] { "north", "south" },
                new[] { "45.5", "46" },
                new[] { "-73.6", "-74" });

            Assert.Equal(new[] { typeof(int), typeof(long), typeof(double), typeof(DateTime), typeof(bool), typeof(string), typeof(double), typeof(double) }, spec.FieldTypes);
            Assert.Equal("id", spec.IdField);
            Assert.Equal("timestamp", spec.TimeField);
            Assert.Equal(new[] { "latitude", "longitude" }, spec.LocationFields);
        }

        [Fact]
        public void EstimateFormatFallsBack()
        {
            // A name that only contains "id", a "time" field (the one typed date-time), "lat" with "lng".
            var spec = Estimate(
                new[] { "userId", "start time", "lat", "lng", "end time" },
                new[] { "u1", "u2" },
                new[] { "2020-01-02", "soon" },
                new[] { "45.5", "46" },
                new[] { "-73.6", "-74" },
                new[] { "2020-01-02", "2020-01-03" });
            Assert.Equal(new[] { typeof(string), typeof(string), typeof(double), typeof(double), typeof(DateTime) }, spec.FieldTypes);
            // "userId" is found by the looser id matcher; "start time" is typed string because of
            // "soon", so it is not a time candidate and "end time" wins.
            Assert.Equal(("userId", "end time"), (spec.IdField, spec.TimeField));
            Assert.Equal(new[] { "lat", "lng" }, spec.LocationFields);

            // No id, time or position fields; dates that are under two thirds of a column make it text.
            spec = Estimate(new[] { "name", "time" }, new[] { "a" }, new[] { "2020-01-02", "7", "8" });
            // Columns may differ in length, here one value against three.
            Assert.Equal(new[] { typeof(string), typeof(string) }, spec.FieldTypes);
            Assert.Equal(("", ""), (spec.IdField, spec.TimeField));
            // The empty array is expected to remain after DetectLocationFields runs.
            Assert.Empty(spec.LocationFields);
        }
    }
}
