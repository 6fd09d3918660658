/*
 * A tagged union of the values that type inference reads from sample text. Each nested sealed case
 * holds one value and passes a fixed tag, 0 to 7, to the base constructor; the Is*Case properties
 * only compare that tag. The parse closure turns a string into a case. Equality and hashing first
 * require equal tags, then pass value comparison to ColumnInference helpers.
 */
namespace Lantedor.Platform.Parsers.Interfaces
{
    using System;
    using System.Collections;
    using System.Diagnostics;
    using Microsoft.FSharp.Core;

    /// <summary>
    /// A sample value, as the type inference reads it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ParsedType : IEquatable<ParsedType>, IStructuralEquatable
    {
        /// <summary>
        /// The case number that the Is*Case properties and every Equals method compare; it is fixed
        /// when the case is built.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly int _tag;

        internal ParsedType(int _tag)
        {
            this._tag = _tag;
        }

        public int Tag => this._tag;

        /// <summary>
        /// Each read builds a new closure. Invoke maps "42" to IntegerCase, "5000000000" (past int
        /// range) to LongCase, "" or "null" to NullableCase with the text kept, and "hello" to
        /// StringCase.
        /// </summary>
        public static FSharpFunc<string, ParsedType> parse => new Closures.ColumnInference.ParsedValueParser();

        public static ParsedType NewIntegerCase(int item) => new IntegerCase(item);

        public static ParsedType NewLongCase(long item) => new LongCase(item);

        public static ParsedType NewFloatCase(double item) => new FloatCase(item);

        public static ParsedType NewDateTimeCase(DateTime item) => new DateTimeCase(item);

        public static ParsedType NewBoolCase(bool item) => new BoolCase(item);

        public static ParsedType NewNullableCase(string item) => new NullableCase(item);

        public static ParsedType NewGeoPointCase(InferenceInternal.GeoPoint item) => new GeoPointCase(item);

        public static ParsedType NewStringCase(string item) => new StringCase(item);

        /// <summary>
        /// These numbers must match the tags the case constructors pass: IntegerCase 0, LongCase 1,
        /// FloatCase 2, DateTimeCase 3, BoolCase 4, NullableCase 5, GeoPointCase 6, StringCase 7.
        /// </summary>
        public bool IsIntegerCase => this.Tag == 0;

        public bool IsLongCase => this.Tag == 1;

        public bool IsFloatCase => this.Tag == 2;

        public bool IsDateTimeCase => this.Tag == 3;

        public bool IsBoolCase => this.Tag == 4;

        public bool IsNullableCase => this.Tag == 5;

        public bool IsGeoPointCase => this.Tag == 6;

        public bool IsStringCase => this.Tag == 7;

        public bool IsEpochCase => this.Tag == 8;

        /// <summary>
        /// Every case follows this pattern: an internal constructor fixes the tag, and Item exposes
        /// the value. The two numbers in CompilationMapping are the case's tag and the field's
        /// position.
        /// </summary>
        [Serializable]
        public sealed class IntegerCase : ParsedType
        {
            internal readonly int item;

            internal IntegerCase(int item) : base(0) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public int Item => this.item;
        }

        [Serializable]
        public sealed class LongCase : ParsedType
        {
            internal readonly long item;

            internal LongCase(long item) : base(1) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 1, 0)]
            public long Item => this.item;
        }

        [Serializable]
        public sealed class FloatCase : ParsedType
        {
            internal readonly double item;

            internal FloatCase(double item) : base(2) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 2, 0)]
            public double Item => this.item;
        }

        [Serializable]
        public sealed class DateTimeCase : ParsedType
        {
            internal readonly DateTime item;

            internal DateTimeCase(DateTime item) : base(3) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 3, 0)]
            public DateTime Item => this.item;
        }

        [Serializable]
        public sealed class BoolCase : ParsedType
        {
            internal readonly bool item;

            internal BoolCase(bool item) : base(4) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 4, 0)]
            public bool Item => this.item;
        }

        [Serializable]
        public sealed class NullableCase : ParsedType
        {
            internal readonly string item;

            internal NullableCase(string item) : base(5) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 5, 0)]
            public string Item => this.item;
        }

        [Serializable]
        public sealed class GeoPointCase : ParsedType
        {
            internal readonly InferenceInternal.GeoPoint item;

            internal GeoPointCase(InferenceInternal.GeoPoint item) : base(6) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 6, 0)]
            public InferenceInternal.GeoPoint Item => this.item;
        }

        [Serializable]
        public sealed class StringCase : ParsedType
        {
            internal readonly string item;

            internal StringCase(string item) : base(7) { this.item = item; }

            [CompilationMapping(SourceConstructFlags.Field, 7, 0)]
            public string Item => this.item;
        }

        /// <summary>
        /// A null argument gives false, and differing tags end the check before any value is
        /// compared, so IntegerCase(1) never equals LongCase(1).
        /// </summary>
        public bool Equals(ParsedType obj)
        {
            return obj != null && this.Tag == obj.Tag && Closures.ColumnInference.ValueEquals(this, obj, null);
        }

        public override bool Equals(object obj)
        {
            return obj is ParsedType parsedType && this.Equals(parsedType);
        }

        /// <summary>
        /// The structural form takes the caller's comparer and also checks tags first, so
        /// StringCase("a") and NullableCase("a") differ.
        /// </summary>
        public bool Equals(object obj, IEqualityComparer comp)
        {
            return obj is ParsedType parsedType
                && this.Tag == parsedType.Tag
                && Closures.ColumnInference.EqualsWithComparer(this, parsedType, comp, null);
        }

        public int GetHashCode(IEqualityComparer comp) => Closures.ColumnInference.ComputeHash(comp, this, null);

        /// <summary>
        /// The plain hash is the structural hash under the F# generic equality comparer, so two
        /// StringCase("a") values hash alike.
        /// </summary>
        public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
    }
}
