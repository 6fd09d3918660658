/*
 * Infers a .NET column type from text cells. A parser function object turns each cell into a
 * ParsedType case: nullable, integer, long, float, DateTime, bool, optionally a geo point, and
 * otherwise string. Resolver methods then vote over a whole column of those cases: any string cell
 * wins first, then an all-bool-or-nullable column, and the rest goes to numeric rules that pick
 * double, long, DateTime, string or int in that order. The nested sealed classes are small
 * FSharpFunc objects that the ArrayModule and SeqModule helpers call once per element; the
 * Check-suffixed ones feed the Alt resolver chain. Tag-dispatched hash and equality helpers, plus
 * a name-based latitude/longitude detector, complete the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Lantedor.Platform.Parsers.Interfaces;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Closures
{
	/// <summary>
	/// The switches below share one ParsedType tag numbering, as the casts in each case show: 0
	/// integer, 1 long, 2 float, 3 DateTime, 4 bool, 5 nullable, 6 geo point, 7 string.
	/// </summary>
	internal static class ColumnInference
	{
		/// <summary>
		/// Immutable F# list of two parser namespace names. It is built with Cons, so the first
		/// argument passed is the list's head.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly FSharpList<string> ParserNamespaces = FSharpList<string>.Cons("Lantedor.Ingestion.Role.Parsers", FSharpList<string>.Cons("Lantedor.Platform.Parsers", FSharpList<string>.Empty));

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static int ParseCount;

		/// <summary>
		/// Hashes a ParsedType as a fixed seed plus the payload's hash plus a per-tag offset (tag
		/// &lt;&lt; 6) + (tag &gt;&gt; 2), so equal payloads in different cases tend to hash apart.
		/// Tag 0 adds no offset, tag 1 adds 64, tag 4 adds 256 + 1 = 257 and tag 7 adds 448 + 1 =
		/// 449. Double, DateTime and GeoPoint payloads are hashed through the supplied comparer;
		/// ints, bools and strings are hashed directly. Unknown tags hash to 0.
		/// </summary>
		internal static int ComputeHash(IEqualityComparer comparer, ParsedType parsedType, Unit unitVar)
		{
			switch (parsedType.Tag)
			{
			case 0:
			{
				ParsedType.IntegerCase integerCase = (ParsedType.IntegerCase)parsedType;
				return -1640531527 + (integerCase.item + 0);
			}
			case 1:
			{
				ParsedType.LongCase longCase = (ParsedType.LongCase)parsedType;
				// Folds the 64-bit value into 32 bits by XOR of its low and high halves; for
				// example 0x1_0000_0001 gives 1 ^ 1 = 0 before the offset is added.
				return -1640531527 + (((int)longCase.item ^ (int)(longCase.item >> 32)) + ((1 << 6) + (1 >> 2)));
			}
			case 2:
			{
				ParsedType.FloatCase floatCase = (ParsedType.FloatCase)parsedType;
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comparer, floatCase.item) + ((2 << 6) + (2 >> 2)));
			}
			case 3:
			{
				ParsedType.DateTimeCase dateTimeCase = (ParsedType.DateTimeCase)parsedType;
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<DateTime>(comparer, dateTimeCase.item) + ((3 << 6) + (3 >> 2)));
			}
			case 4:
			{
				ParsedType.BoolCase boolCase = (ParsedType.BoolCase)parsedType;
				return -1640531527 + ((boolCase.item ? 1 : 0) + ((4 << 6) + (4 >> 2)));
			}
			case 5:
			{
				ParsedType.NullableCase nullableCase = (ParsedType.NullableCase)parsedType;
				// A null payload contributes 0 instead of calling GetHashCode on null; the string
				// case below does the same.
				return -1640531527 + (((!object.ReferenceEquals(nullableCase.item, null)) ? nullableCase.item.GetHashCode() : 0) + ((5 << 6) + (5 >> 2)));
			}
			case 6:
			{
				ParsedType.GeoPointCase geoPointCase = (ParsedType.GeoPointCase)parsedType;
				return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<InferenceInternal.GeoPoint>(comparer, geoPointCase.item) + ((6 << 6) + (6 >> 2)));
			}
			case 7:
			{
				ParsedType.StringCase stringCase = (ParsedType.StringCase)parsedType;
				return -1640531527 + (((!object.ReferenceEquals(stringCase.item, null)) ? stringCase.item.GetHashCode() : 0) + ((7 << 6) + (7 >> 2)));
			}
			default:
				return 0;
			}
		}

		/// <summary>
		/// Case-by-case equality that assumes both values carry the same tag. Other is cast to
		/// parsedType's case class, so mismatched tags throw InvalidCastException. Floats compare
		/// with ==, so two NaN payloads are unequal here, unlike in ValueEquals. DateTime and
		/// GeoPoint go through the comparer, and strings use ordinal string.Equals, under which two
		/// nulls are equal.
		/// </summary>
		internal static bool EqualsWithComparer(ParsedType parsedType, ParsedType other, IEqualityComparer comparer, Unit unitVar)
		{
			switch (parsedType.Tag)
			{
			case 0:
			{
				ParsedType.IntegerCase integerCase = (ParsedType.IntegerCase)parsedType;
				ParsedType.IntegerCase integerCase2 = (ParsedType.IntegerCase)other;
				return integerCase.item == integerCase2.item;
			}
			case 1:
			{
				ParsedType.LongCase longCase = (ParsedType.LongCase)parsedType;
				ParsedType.LongCase longCase2 = (ParsedType.LongCase)other;
				return longCase.item == longCase2.item;
			}
			case 2:
			{
				ParsedType.FloatCase floatCase = (ParsedType.FloatCase)parsedType;
				ParsedType.FloatCase floatCase2 = (ParsedType.FloatCase)other;
				return floatCase.item == floatCase2.item;
			}
			case 3:
			{
				ParsedType.DateTimeCase dateTimeCase = (ParsedType.DateTimeCase)parsedType;
				ParsedType.DateTimeCase dateTimeCase2 = (ParsedType.DateTimeCase)other;
				return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<DateTime>(comparer, dateTimeCase.item, dateTimeCase2.item);
			}
			case 4:
			{
				ParsedType.BoolCase boolCase = (ParsedType.BoolCase)parsedType;
				ParsedType.BoolCase boolCase2 = (ParsedType.BoolCase)other;
				return boolCase.item == boolCase2.item;
			}
			case 5:
			{
				ParsedType.NullableCase nullableCase = (ParsedType.NullableCase)parsedType;
				ParsedType.NullableCase nullableCase2 = (ParsedType.NullableCase)other;
				return string.Equals(nullableCase.item, nullableCase2.item);
			}
			case 6:
			{
				ParsedType.GeoPointCase geoPointCase = (ParsedType.GeoPointCase)parsedType;
				ParsedType.GeoPointCase geoPointCase2 = (ParsedType.GeoPointCase)other;
				return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<InferenceInternal.GeoPoint>(comparer, geoPointCase.item, geoPointCase2.item);
			}
			case 7:
			{
				ParsedType.StringCase stringCase = (ParsedType.StringCase)parsedType;
				ParsedType.StringCase stringCase2 = (ParsedType.StringCase)other;
				return string.Equals(stringCase.item, stringCase2.item);
			}
			default:
				return false;
			}
		}

		/// <summary>
		/// Sets spec.LocationFields to a two-element [latitude, longitude] pair when the field
		/// names contain a case-insensitive "lat" and also one of "lon", "long" or "lng"; otherwise
		/// LocationFields is left as it was. Each search keeps only the first matching name in
		/// FieldNames order. Example: FieldNames ["id", "Latitude", "Longitude"] yields
		/// ["Latitude", "Longitude"].
		/// </summary>
		internal static void DetectLocationFields<TSpec>(TSpec spec, Unit unitVar) where TSpec : IDataRegistration
		{
			FSharpOption<string> latField = ArrayModule.TryFind<string>(new ColumnInference.ContainsLatMatcher(), spec.FieldNames);
			FSharpOption<string> lonField = ArrayModule.TryFind<string>(new ColumnInference.ContainsLonMatcher(), spec.FieldNames);
			FSharpOption<string> longField = ArrayModule.TryFind<string>(new ColumnInference.ContainsLongMatcher(), spec.FieldNames);
			FSharpOption<string> lngField = ArrayModule.TryFind<string>(new ColumnInference.ContainsLngMatcher(), spec.FieldNames);
			// None is represented as null for FSharpOption, so this returns early unless both a
			// lat field and at least one longitude-style field were found.
			if (latField == null || (lonField == null && longField == null && lngField == null))
			{
				return;
			}
			// Longitude candidates are tried in the order lon, long, lng, and the first one
			// present is paired with the lat field.
			if (lonField != null)
			{
				spec.LocationFields = new string[] { latField.Value, lonField.Value };
				return;
			}
			if (longField != null)
			{
				spec.LocationFields = new string[] { latField.Value, longField.Value };
				return;
			}
			if (lngField != null)
			{
				spec.LocationFields = new string[] { latField.Value, lngField.Value };
			}
		}

		/// <summary>
		/// Scores 1 for long, DateTime and nullable cells and 0 for every other cell, plain
		/// integers included. ResolveColumnType averages these scores over the column.
		/// </summary>
		internal static int DateScore(ParsedType s)
		{
			switch (s.Tag)
			{
			case 1:
			case 3:
			case 5:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Picks long, DateTime, string or int for a column with no float cells, since
		/// ResolveNumericColumnType checks floats first. Long wins when at least one cell is long
		/// and every cell is integer, long or nullable. Failing that, any DateTime cell makes the
		/// column DateTime or string. A column with neither long nor DateTime cells is int.
		/// </summary>
		internal static Type ResolveColumnType(ParsedType[] parsedColumn, Unit unitVar)
		{
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsLongParsedValue(), parsedColumn) && ArrayModule.ForAll<ParsedType>(new ColumnInference.IsIntegerLongOrNullable(), parsedColumn))
			{
				return typeof(long);
			}
			// A single DateTime cell commits the column to DateTime or string; from here it can no
			// longer come back as int.
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsDateTimeParsedValue(), parsedColumn))
			{
				if (parsedColumn == null)
				{
					throw new ArgumentNullException("array");
				}
				int[] dateScores = new int[parsedColumn.Length];
				for (int i = 0; i < dateScores.Length; i++)
				{
					dateScores[i] = ColumnInference.DateScore(parsedColumn[i]);
				}
				int dateScoreSum = 0;
				for (int j = 0; j < dateScores.Length; j++)
				{
					// Checked addition raises OverflowException rather than wrapping; the sum is
					// at most the cell count.
					dateScoreSum = checked(dateScoreSum + dateScores[j]);
				}
				bool allDateTimeLike = ArrayModule.ForAll<ParsedType>(new ColumnInference.IsDateTimeLike(), parsedColumn);
				// DateTime needs a score average of at least 0.6666 and no bool, float, geo point
				// or string cell. Example: [DateTime, DateTime, Integer] scores 2/3 ≈ 0.6667 and
				// passes. [DateTime, Integer, Integer] scores 1/3 and falls to string.
				if ((double)dateScoreSum / parsedColumn.Length >= 0.6666 && allDateTimeLike)
				{
					return typeof(DateTime);
				}
				return typeof(string);
			}
			// Reached when the long rule failed and no DateTime cell exists, so a column of
			// integers and nullables ends up int.
			return typeof(int);
		}

		/// <summary>
		/// Any float cell makes the whole column double, even alongside integers, nullables or
		/// DateTimes. Only float-free columns reach ResolveColumnType.
		/// </summary>
		internal static Type ResolveNumericColumnType(ParsedType[] parsedColumn, Unit unitVar)
		{
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsFloatParsedValue(), parsedColumn))
			{
				return typeof(double);
			}
			return ColumnInference.ResolveColumnType(parsedColumn, null);
		}

		/// <summary>
		/// Same scoring as DateScore, used by the Alt resolver chain.
		/// </summary>
		internal static int DateScoreAlt(ParsedType s)
		{
			switch (s.Tag)
			{
			case 1:
			case 3:
			case 5:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Same rules and the same 0.6666 DateTime threshold as ResolveColumnType, built from the
		/// Check predicate objects and DateScoreAlt. A change to one chain is not picked up by the
		/// other.
		/// </summary>
		internal static Type ResolveColumnTypeAlt(ParsedType[] parsedColumn, Unit unitVar)
		{
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsLongParsedValueCheck(), parsedColumn) && ArrayModule.ForAll<ParsedType>(new ColumnInference.IsIntegerLongOrNullableCheck(), parsedColumn))
			{
				return typeof(long);
			}
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsDateTimeParsedValueCheck(), parsedColumn))
			{
				if (parsedColumn == null)
				{
					throw new ArgumentNullException("array");
				}
				int[] dateScores = new int[parsedColumn.Length];
				for (int i = 0; i < dateScores.Length; i++)
				{
					dateScores[i] = ColumnInference.DateScoreAlt(parsedColumn[i]);
				}
				int dateScoreSum = 0;
				for (int j = 0; j < dateScores.Length; j++)
				{
					dateScoreSum = checked(dateScoreSum + dateScores[j]);
				}
				bool allDateTimeLike = ArrayModule.ForAll<ParsedType>(new ColumnInference.IsDateTimeLikeCheck(), parsedColumn);
				if ((double)dateScoreSum / parsedColumn.Length >= 0.6666 && allDateTimeLike)
				{
					return typeof(DateTime);
				}
				return typeof(string);
			}
			return typeof(int);
		}

		/// <summary>
		/// Float-first step of the Alt chain, mirroring ResolveNumericColumnType.
		/// </summary>
		internal static Type ResolveNumericColumnTypeAlt(ParsedType[] parsedColumn, Unit unitVar)
		{
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsFloatParsedValueCheck(), parsedColumn))
			{
				return typeof(double);
			}
			return ColumnInference.ResolveColumnTypeAlt(parsedColumn, null);
		}

		/// <summary>
		/// Top of the Alt chain: any string cell forces string, a column made only of bool and
		/// nullable cells is bool, and everything else goes to the numeric rules. An empty column
		/// returns bool because ForAll holds vacuously on an empty array, and an all-nullable
		/// column is bool as well.
		/// </summary>
		internal static Type ResolveFieldType(ParsedType[] parsedColumn)
		{
			if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsStringParsedValueCheck(), parsedColumn))
			{
				return typeof(string);
			}
			if (ArrayModule.ForAll<ParsedType>(new ColumnInference.IsBoolOrNullableCheck(), parsedColumn))
			{
				return typeof(bool);
			}
			return ColumnInference.ResolveNumericColumnTypeAlt(parsedColumn, null);
		}

		/// <summary>
		/// Structural equality for two values with the same tag, with the same cast precondition as
		/// EqualsWithComparer. It differs for floats, where two NaN payloads count as equal so the
		/// relation stays reflexive. It also compares DateTime and GeoPoint without a comparer.
		/// </summary>
		internal static bool ValueEquals(ParsedType @this, ParsedType obj, Unit unitVar)
		{
			switch (@this.Tag)
			{
			case 0:
			{
				ParsedType.IntegerCase integerCase = (ParsedType.IntegerCase)@this;
				ParsedType.IntegerCase integerCase2 = (ParsedType.IntegerCase)obj;
				return integerCase.item == integerCase2.item;
			}
			case 1:
			{
				ParsedType.LongCase longCase = (ParsedType.LongCase)@this;
				ParsedType.LongCase longCase2 = (ParsedType.LongCase)obj;
				return longCase.item == longCase2.item;
			}
			case 2:
			{
				ParsedType.FloatCase floatCase = (ParsedType.FloatCase)@this;
				ParsedType.FloatCase floatCase2 = (ParsedType.FloatCase)obj;
				double item = floatCase.item;
				double item2 = floatCase2.item;
				// NaN == NaN is false in IEEE arithmetic, hence the explicit IsNaN pair; 1.0
				// against 1.0 is already true through the first test.
				return item == item2 || (double.IsNaN(item) && double.IsNaN(item2));
			}
			case 3:
			{
				ParsedType.DateTimeCase dateTimeCase = (ParsedType.DateTimeCase)@this;
				ParsedType.DateTimeCase dateTimeCase2 = (ParsedType.DateTimeCase)obj;
				return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<DateTime>(dateTimeCase.item, dateTimeCase2.item);
			}
			case 4:
			{
				ParsedType.BoolCase boolCase = (ParsedType.BoolCase)@this;
				ParsedType.BoolCase boolCase2 = (ParsedType.BoolCase)obj;
				return boolCase.item == boolCase2.item;
			}
			case 5:
			{
				ParsedType.NullableCase nullableCase = (ParsedType.NullableCase)@this;
				ParsedType.NullableCase nullableCase2 = (ParsedType.NullableCase)obj;
				return string.Equals(nullableCase.item, nullableCase2.item);
			}
			case 6:
			{
				ParsedType.GeoPointCase geoPointCase = (ParsedType.GeoPointCase)@this;
				ParsedType.GeoPointCase geoPointCase2 = (ParsedType.GeoPointCase)obj;
				return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<InferenceInternal.GeoPoint>(geoPointCase.item, geoPointCase2.item);
			}
			case 7:
			{
				ParsedType.StringCase stringCase = (ParsedType.StringCase)@this;
				ParsedType.StringCase stringCase2 = (ParsedType.StringCase)obj;
				return string.Equals(stringCase.item, stringCase2.item);
			}
			default:
				return false;
			}
		}

		/// <summary>
		/// Wraps the shared int parser as a function object so InferenceInternal.toOptionFunc can
		/// call it; the (success, value) pair is passed through unchanged.
		/// </summary>
		[Serializable]
		internal sealed class IntTryParser : FSharpFunc<string, Tuple<bool, int>>
		{
			[DebuggerNonUserCode]
			internal IntTryParser()
			{
			}

			public override Tuple<bool, int> Invoke(string s)
			{
				return InferenceInternal.intTryParse(s);
			}
		}

		/// <summary>
		/// Function-object wrapper around the shared 64-bit integer parser.
		/// </summary>
		[Serializable]
		internal sealed class LongTryParser : FSharpFunc<string, Tuple<bool, long>>
		{
			[DebuggerNonUserCode]
			internal LongTryParser()
			{
			}

			public override Tuple<bool, long> Invoke(string s)
			{
				return InferenceInternal.int64TryParse(s);
			}
		}

		/// <summary>
		/// Function-object wrapper around the shared float parser.
		/// </summary>
		[Serializable]
		internal sealed class DoubleTryParser : FSharpFunc<string, Tuple<bool, double>>
		{
			[DebuggerNonUserCode]
			internal DoubleTryParser()
			{
			}

			public override Tuple<bool, double> Invoke(string s)
			{
				return InferenceInternal.floatTryParse(s);
			}
		}

		/// <summary>
		/// Wraps DateTime.TryParse, which reads the current culture. On failure the pair is (false,
		/// default(DateTime)), so the value is only meaningful when the flag is true.
		/// </summary>
		[Serializable]
		internal sealed class DateTimeTryParser : FSharpFunc<string, Tuple<bool, DateTime>>
		{
			[DebuggerNonUserCode]
			internal DateTimeTryParser()
			{
			}

			public override Tuple<bool, DateTime> Invoke(string text)
			{
				DateTime result = default(DateTime);
				return new Tuple<bool, DateTime>(DateTime.TryParse(text, out result), result);
			}
		}

		[Serializable]
		internal sealed class ParsedValueParser : FSharpFunc<string, ParsedType>
		{
			[DebuggerNonUserCode]
			internal ParsedValueParser()
			{
			}

			/// <summary>
			/// Classifies one cell by trying parsers in a fixed order and returning the first hit:
			/// nullable, int, long, double, DateTime, bool, and finally string, which never fails.
			/// The order decides the case. Text the int parser accepts is never tried as long or
			/// double, and text any numeric parser accepts never becomes a DateTime. Each attempt
			/// yields an FSharpOption whose None is null.
			/// </summary>
			public override ParsedType Invoke(string text)
			{
				FSharpOption<string> nullable = InferenceInternal.nullableTryParse(text);
				if (nullable != null)
				{
					return ParsedType.NewNullableCase(nullable.Value);
				}
				// A fresh parser object is created on every call; it holds no state, so one cell's
				// result does not depend on earlier cells.
				FSharpOption<int> integer = InferenceInternal.toOptionFunc<string, int>(new ColumnInference.IntTryParser(), text);
				if (integer != null)
				{
					return ParsedType.NewIntegerCase(integer.Value);
				}
				FSharpOption<long> int64 = InferenceInternal.toOptionFunc<string, long>(new ColumnInference.LongTryParser(), text);
				if (int64 != null)
				{
					return ParsedType.NewLongCase(int64.Value);
				}
				FSharpOption<double> float64 = InferenceInternal.toOptionFunc<string, double>(new ColumnInference.DoubleTryParser(), text);
				if (float64 != null)
				{
					return ParsedType.NewFloatCase(float64.Value);
				}
				FSharpOption<DateTime> dateTime = InferenceInternal.toOptionFunc<string, DateTime>(new ColumnInference.DateTimeTryParser(), text);
				if (dateTime != null)
				{
					return ParsedType.NewDateTimeCase(dateTime.Value);
				}
				FSharpOption<bool> boolean = InferenceInternal.boolTryParse(text);
				if (boolean != null)
				{
					return ParsedType.NewBoolCase(boolean.Value);
				}
				// The fallback keeps the original text, and one such cell is what makes a column
				// resolve to string.
				return ParsedType.NewStringCase(text);
			}
		}

		/// <summary>
		/// Geo chain counterparts; each one forwards to the same InferenceInternal parser as its
		/// non-geo twin.
		/// </summary>
		[Serializable]
		internal sealed class GeoIntTryParser : FSharpFunc<string, Tuple<bool, int>>
		{
			[DebuggerNonUserCode]
			internal GeoIntTryParser()
			{
			}

			public override Tuple<bool, int> Invoke(string s)
			{
				return InferenceInternal.intTryParse(s);
			}
		}

		[Serializable]
		internal sealed class GeoLongTryParser : FSharpFunc<string, Tuple<bool, long>>
		{
			[DebuggerNonUserCode]
			internal GeoLongTryParser()
			{
			}

			public override Tuple<bool, long> Invoke(string s)
			{
				return InferenceInternal.int64TryParse(s);
			}
		}

		[Serializable]
		internal sealed class GeoDoubleTryParser : FSharpFunc<string, Tuple<bool, double>>
		{
			[DebuggerNonUserCode]
			internal GeoDoubleTryParser()
			{
			}

			public override Tuple<bool, double> Invoke(string s)
			{
				return InferenceInternal.floatTryParse(s);
			}
		}

		[Serializable]
		internal sealed class GeoDateTimeTryParser : FSharpFunc<string, Tuple<bool, DateTime>>
		{
			[DebuggerNonUserCode]
			internal GeoDateTimeTryParser()
			{
			}

			public override Tuple<bool, DateTime> Invoke(string text)
			{
				DateTime result = default(DateTime);
				return new Tuple<bool, DateTime>(DateTime.TryParse(text, out result), result);
			}
		}

		[Serializable]
		internal sealed class GeoParsedValueParser : FSharpFunc<string, ParsedType>
		{
			[DebuggerNonUserCode]
			internal GeoParsedValueParser()
			{
			}

			/// <summary>
			/// Same ordered classification as ParsedValueParser, with one extra step: after bool
			/// fails, the text is tried as a geo point before the string fallback. Numeric,
			/// DateTime and bool parsers run first, so only text they all reject can become a
			/// GeoPoint.
			/// </summary>
			public override ParsedType Invoke(string text)
			{
				FSharpOption<string> nullable = InferenceInternal.nullableTryParse(text);
				if (nullable != null)
				{
					return ParsedType.NewNullableCase(nullable.Value);
				}
				FSharpOption<int> integer = InferenceInternal.toOptionFunc<string, int>(new ColumnInference.GeoIntTryParser(), text);
				if (integer != null)
				{
					return ParsedType.NewIntegerCase(integer.Value);
				}
				FSharpOption<long> int64 = InferenceInternal.toOptionFunc<string, long>(new ColumnInference.GeoLongTryParser(), text);
				if (int64 != null)
				{
					return ParsedType.NewLongCase(int64.Value);
				}
				FSharpOption<double> float64 = InferenceInternal.toOptionFunc<string, double>(new ColumnInference.GeoDoubleTryParser(), text);
				if (float64 != null)
				{
					return ParsedType.NewFloatCase(float64.Value);
				}
				FSharpOption<DateTime> dateTime = InferenceInternal.toOptionFunc<string, DateTime>(new ColumnInference.GeoDateTimeTryParser(), text);
				if (dateTime != null)
				{
					return ParsedType.NewDateTimeCase(dateTime.Value);
				}
				FSharpOption<bool> boolean = InferenceInternal.boolTryParse(text);
				if (boolean != null)
				{
					return ParsedType.NewBoolCase(boolean.Value);
				}
				FSharpOption<InferenceInternal.GeoPoint> geoPoint = InferenceInternal.geoPointTryParse(text);
				if (geoPoint != null)
				{
					return ParsedType.NewGeoPointCase(geoPoint.Value);
				}
				return ParsedType.NewStringCase(text);
			}
		}

		/// <summary>
		/// Exact, case-insensitive ordinal match against "id": "ID" matches, "UserId" does not.
		/// </summary>
		[Serializable]
		internal sealed class IdNameMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal IdNameMatcher()
			{
			}

			public override bool Invoke(string name)
			{
				return name.Equals("id", StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// Substring match rather than exact match, so "UserId" and "Width" both match.
		/// </summary>
		[Serializable]
		internal sealed class ContainsIdMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsIdMatcher()
			{
			}

			public override bool Invoke(string name)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(name, "id", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Type test by generic equality against typeof(DateTime); the nullable DateTime? is a
		/// different Type and does not match.
		/// </summary>
		[Serializable]
		internal sealed class IsDateTimeType : FSharpFunc<Type, bool>
		{
			[DebuggerNonUserCode]
			internal IsDateTimeType()
			{
			}

			public override bool Invoke(Type ty)
			{
				return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Type>(ty, typeof(DateTime));
			}
		}

		/// <summary>
		/// Case-insensitive ordinal substring tests for name heuristics. Shorter patterns match
		/// more loosely; for example "time" also matches every name containing "timestamp".
		/// </summary>
		[Serializable]
		internal sealed class ContainsTimestampMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsTimestampMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "timestamp", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsTimeMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsTimeMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "time", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsLatitudeMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLatitudeMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "latitude", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsLongitudeMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLongitudeMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "longitude", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsLocationMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLocationMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "location", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Matches any name with an x in either case, such as "Max" or "index".
		/// </summary>
		[Serializable]
		internal sealed class ContainsXMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsXMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "x", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Matches any name with a y in either case.
		/// </summary>
		[Serializable]
		internal sealed class ContainsYMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsYMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "y", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Used by DetectLocationFields; besides "Latitude" it also hits names such as "Relation".
		/// </summary>
		[Serializable]
		internal sealed class ContainsLatMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLatMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "lat", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsLonMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLonMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "lon", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Any name containing "long" also contains "lon", so such names are matched by
		/// ContainsLonMatcher as well.
		/// </summary>
		[Serializable]
		internal sealed class ContainsLongMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLongMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "long", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		[Serializable]
		internal sealed class ContainsLngMatcher : FSharpFunc<string, bool>
		{
			[DebuggerNonUserCode]
			internal ContainsLngMatcher()
			{
			}

			public override bool Invoke(string s)
			{
				return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s, "lng", CompareOptions.OrdinalIgnoreCase) >= 0;
			}
		}

		/// <summary>
		/// Tag-7 test used by ResolveColumnTypeFromSeq to force a string column.
		/// </summary>
		[Serializable]
		internal sealed class IsStringParsedValue : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsStringParsedValue()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 7;
			}
		}

		/// <summary>
		/// Bool (4) or nullable (5) test; a column passing it for every cell resolves to bool.
		/// </summary>
		[Serializable]
		internal sealed class IsBoolOrNullable : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsBoolOrNullable()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 4:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}

		/// <summary>
		/// Resolves a column given as any sequence by first copying it into an array once. This
		/// keeps the several Exists and ForAll passes from re-enumerating a lazy source such as
		/// ParsedValueMapper's output, which would re-run parsing each time. The rules match
		/// ResolveFieldType but use the unsuffixed chain.
		/// </summary>
		[Serializable]
		internal sealed class ResolveColumnTypeFromSeq : FSharpFunc<IEnumerable<ParsedType>, Type>
		{
			[DebuggerNonUserCode]
			internal ResolveColumnTypeFromSeq()
			{
			}

			public override Type Invoke(IEnumerable<ParsedType> parsedColumnSeq)
			{
				ParsedType[] array = SeqModule.ToArray<ParsedType>(parsedColumnSeq);
				if (ArrayModule.Exists<ParsedType>(new ColumnInference.IsStringParsedValue(), array))
				{
					return typeof(string);
				}
				if (ArrayModule.ForAll<ParsedType>(new ColumnInference.IsBoolOrNullable(), array))
				{
					return typeof(bool);
				}
				return ColumnInference.ResolveNumericColumnType(array, null);
			}
		}

		/// <summary>
		/// Lazy per-cell mapping: SeqModule.Map runs the stored parser only when the result is
		/// enumerated, and again on every enumeration.
		/// </summary>
		[Serializable]
		internal sealed class ParsedValueMapper : FSharpFunc<IEnumerable<string>, IEnumerable<ParsedType>>
		{
			[DebuggerNonUserCode]
			internal ParsedValueMapper(FSharpFunc<string, ParsedType> mapping)
			{
				this.mapping = mapping;
			}

			public override IEnumerable<ParsedType> Invoke(IEnumerable<string> source)
			{
				return SeqModule.Map<string, ParsedType>(this.mapping, source);
			}

			/// <summary>
			/// Parser applied to each cell, assigned in the constructor.
			/// </summary>
			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, ParsedType> mapping;
		}

		[Serializable]
		internal sealed class IsFloatParsedValue : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsFloatParsedValue()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 2;
			}
		}

		[Serializable]
		internal sealed class IsLongParsedValue : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsLongParsedValue()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 1;
			}
		}

		/// <summary>
		/// Cells allowed in a long column: integers widen to long, and nullable cells are
		/// tolerated.
		/// </summary>
		[Serializable]
		internal sealed class IsIntegerLongOrNullable : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsIntegerLongOrNullable()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 0:
				case 1:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}

		[Serializable]
		internal sealed class IsDateTimeParsedValue : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsDateTimeParsedValue()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 3;
			}
		}

		/// <summary>
		/// Cells allowed in a DateTime column. Integers are accepted here even though DateScore
		/// gives them 0, so they only lower the 2/3 ratio.
		/// </summary>
		[Serializable]
		internal sealed class IsDateTimeLike : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsDateTimeLike()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 0:
				case 1:
				case 3:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}

		/// <summary>
		/// Eager counterpart of ParsedValueMapper: it parses every cell into a new array of the
		/// same length and index order. A null input throws ArgumentNullException("array"), and an
		/// empty input gives an empty array.
		/// </summary>
		[Serializable]
		internal sealed class ParsedValueArrayMapper : FSharpFunc<string[], ParsedType[]>
		{
			[DebuggerNonUserCode]
			internal ParsedValueArrayMapper(FSharpFunc<string, ParsedType> mapping)
			{
				this.mapping = mapping;
			}

			public override ParsedType[] Invoke(string[] array)
			{
				if (array == null)
				{
					throw new ArgumentNullException("array");
				}
				ParsedType[] parsed = new ParsedType[array.Length];
				for (int i = 0; i < parsed.Length; i++)
				{
					parsed[i] = this.mapping.Invoke(array[i]);
				}
				return parsed;
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			public FSharpFunc<string, ParsedType> mapping;
		}

		/// <summary>
		/// Check-suffixed predicates used by ResolveFieldType and the Alt resolvers; each tests the
		/// same tags as its unsuffixed twin.
		/// </summary>
		[Serializable]
		internal sealed class IsStringParsedValueCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsStringParsedValueCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 7;
			}
		}

		[Serializable]
		internal sealed class IsBoolOrNullableCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsBoolOrNullableCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 4:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}

		[Serializable]
		internal sealed class IsFloatParsedValueCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsFloatParsedValueCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 2;
			}
		}

		[Serializable]
		internal sealed class IsLongParsedValueCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsLongParsedValueCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 1;
			}
		}

		[Serializable]
		internal sealed class IsIntegerLongOrNullableCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsIntegerLongOrNullableCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 0:
				case 1:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}

		[Serializable]
		internal sealed class IsDateTimeParsedValueCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsDateTimeParsedValueCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				return s.Tag == 3;
			}
		}

		/// <summary>
		/// Accepts the same tags as IsDateTimeLike: integer, long, DateTime and nullable.
		/// </summary>
		[Serializable]
		internal sealed class IsDateTimeLikeCheck : FSharpFunc<ParsedType, bool>
		{
			[DebuggerNonUserCode]
			internal IsDateTimeLikeCheck()
			{
			}

			public override bool Invoke(ParsedType s)
			{
				switch (s.Tag)
				{
				case 0:
				case 1:
				case 3:
				case 5:
					return true;
				default:
					return false;
				}
			}
		}
	}
}
