/*
 * Fills a registration's types, id field, time field and location fields from sample columns, in
 * that order. The time field can only be chosen after the types, because only fields typed as
 * date-time are candidates. An empty string marks a missing id or time field, and an empty array
 * marks missing location fields.
 */
namespace Lantedor.Platform.Parsers.Interfaces
{
    using System;
    using System.Collections.Generic;
    using global::Closures;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// Estimates a data format from sample columns, for a parser's EstimateFormat.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class Inference
    {
        /// <summary>
        /// Sets the field types, id, time and location fields of a spec whose FieldNames are set;
        /// columns[i] holds the sample values of FieldNames[i].
        /// </summary>
        public static TSpec estimateFormat<TSpec>(TSpec spec, string[][] columns) where TSpec : IDataRegistration
        {
            var mapper = new ColumnInference.ParsedValueArrayMapper(new ColumnInference.GeoParsedValueParser());
            var fieldTypes = new Type[columns.Length];
            for (int i = 0; i < fieldTypes.Length; i++)
            {
                // Each column's texts are mapped to parsed values and reduced to a single Type,
                // for example "1" and "2" to int, and "5000000000" to long.
                fieldTypes[i] = ColumnInference.ResolveFieldType(mapper.Invoke(columns[i]));
            }
            spec.FieldTypes = fieldTypes;

            // The second matcher is tried only if the first finds no name. TryFind returns the
            // first match in field order, or null (F# None), which becomes "".
            var idField = ArrayModule.TryFind<string>(new ColumnInference.IdNameMatcher(), spec.FieldNames)
                ?? ArrayModule.TryFind<string>(new ColumnInference.ContainsIdMatcher(), spec.FieldNames);
            spec.IdField = idField != null ? idField.Value : "";

            var isDateTime = new ColumnInference.IsDateTimeType();
            var dateTimeFields = new List<string>();
            for (int i = 0; i < fieldTypes.Length; i++)
            {
                if (isDateTime.Invoke(fieldTypes[i]))
                {
                    dateTimeFields.Add(spec.FieldNames[i]);
                }
            }
            // Only date-time typed fields are searched, so a "start time" column holding "soon"
            // loses to a later "end time" of dates.
            var timeField = SeqModule.TryFind<string>(new ColumnInference.ContainsTimestampMatcher(), dateTimeFields)
                ?? SeqModule.TryFind<string>(new ColumnInference.ContainsTimeMatcher(), dateTimeFields);
            spec.TimeField = timeField != null ? timeField.Value : "";

            var latitude = ArrayModule.TryFind<string>(new ColumnInference.ContainsLatitudeMatcher(), spec.FieldNames);
            var longitude = ArrayModule.TryFind<string>(new ColumnInference.ContainsLongitudeMatcher(), spec.FieldNames);
            // Set to an empty array first, so DetectLocationFields is given a spec with
            // LocationFields already set; both a latitude and a longitude name are needed for the
            // pair.
            spec.LocationFields = new string[0];
            if (latitude != null && longitude != null)
            {
                spec.LocationFields = new string[] { latitude.Value, longitude.Value };
            }
            else
            {
                ColumnInference.DetectLocationFields<TSpec>(spec, null);
            }
            return spec;
        }
    }
}
