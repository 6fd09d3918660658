/*
 * Try-parse helpers that let inference test a string against candidate types, reporting the
 * outcome either as F# options or as (success, value) tuples. Numeric parsers read with the
 * invariant culture. toOptionFunc turns the tuple form into an option. geoPointTryParse accepts
 * JSON objects in two shapes, trying one deserialization target and then the other.
 */
namespace Lantedor.Platform.Parsers.Interfaces
{
    using System;
    using System.Globalization;
    using global::Lantedor.Geometry;
    using Microsoft.FSharp.Core;
    using Newtonsoft.Json;

    /// <summary>
    /// Parsing helpers used for type inference.
    /// </summary>
    public static class InferenceInternal
    {
        /// <summary>
        /// Returns Some for null, for "" and for the exact lowercase "null", marking the value as
        /// missing, so "NULL" gives None. A null input comes back as Some(null).
        /// </summary>
        public static FSharpOption<string> nullableTryParse(string s)
        {
            if (s != null)
            {
                if (string.Equals(s, ""))
                {
                    return FSharpOption<string>.Some(s);
                }

                if (string.Equals(s, "null"))
                {
                    return FSharpOption<string>.Some(s);
                }

                // s was not empty or the string "null"
                return FSharpOption<string>.None;
            }

            return FSharpOption<string>.Some(s);
        }

        /// <summary>
        /// Accepts signs, surrounding whitespace, thousands separators, parentheses as a negative
        /// and the invariant currency symbol, so "(1,234)" yields (true, -1234). Overflowing or
        /// invalid text yields (false, 0).
        /// </summary>
        public static Tuple<bool, int> intTryParse(string s)
        {
            var value = 0;
            var success = int.TryParse(
                s,
                NumberStyles.Integer | NumberStyles.AllowParentheses | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol,
                CultureInfo.InvariantCulture,
                out value);
            return new Tuple<bool, int>(success, value);
        }

        public static Tuple<bool, long> int64TryParse(string s)
        {
            var value = 0L;
            var success = long.TryParse(
                s,
                NumberStyles.Integer | NumberStyles.AllowParentheses | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol,
                CultureInfo.InvariantCulture,
                out value);
            return new Tuple<bool, long>(success, value);
        }

        /// <summary>
        /// NumberStyles.Any also allows decimal points and exponents, so "1.5e3" gives (true,
        /// 1500.0). On failure the value is 0.
        /// </summary>
        public static Tuple<bool, double> floatTryParse(string s)
        {
            var value = 0.0;
            var success = double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out value);
            return new Tuple<bool, double>(success, value);
        }

        /// <summary>
        /// Adapts a tuple-returning parser such as intTryParse into an option, so (true, 5) becomes
        /// Some(5) and (false, 0) becomes None.
        /// </summary>
        public static FSharpOption<U> toOptionFunc<T, U>(FSharpFunc<T, Tuple<bool, U>> tryParse, T s)
        {
            var result = tryParse.Invoke(s);
            return result.Item1 ? FSharpOption<U>.Some(result.Item2) : FSharpOption<U>.None;
        }

        /// <summary>
        /// bool.TryParse is case-insensitive and ignores surrounding whitespace, so " TRUE " gives
        /// Some(true), while "1" or "yes" gives None.
        /// </summary>
        public static FSharpOption<bool> boolTryParse(string s)
        {
            var value = false;
            return bool.TryParse(s, out value) ? FSharpOption<bool>.Some(value) : FSharpOption<bool>.None;
        }

        /// <summary>
        /// Mutable latitude/longitude pair whose public properties are the members Json.NET binds
        /// in the fallback deserialization.
        /// </summary>
        [Serializable]
        public class GeoPoint
        {
            internal double LatitudeValue;

            internal double LongitudeValue;

            public double Latitude
            {
                get { return LatitudeValue; }
                set { LatitudeValue = value; }
            }

            public double Longitude
            {
                get { return LongitudeValue; }
                set { LongitudeValue = value; }
            }
        }

        public static FSharpOption<GeoPoint> geoPointTryParse(string s)
        {
            var sTrimmed = s.Trim();
            try
            {
                // A parse is attempted only for text that begins with "{" or ends with "}".
                // Anything else returns null, which is F# None.
                if (sTrimmed.StartsWith("{") || sTrimmed.EndsWith("}"))
                {
                    try
                    {
                        // Coordinate is tried first. Any exception falls back to binding the same
                        // JSON onto GeoPoint, and if that also throws, the outer catch returns
                        // None.
                        var coordinate = JsonConvert.DeserializeObject<Coordinate>(sTrimmed);
                        var geoPoint = new GeoPoint() { Latitude = coordinate.Latitude, Longitude = coordinate.Longitude };
                        return FSharpOption<GeoPoint>.Some(geoPoint);
                    }
                    catch (Exception)
                    {
                        var geoPoint = JsonConvert.DeserializeObject<GeoPoint>(sTrimmed);
                        return FSharpOption<GeoPoint>.Some(geoPoint);
                    }
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
