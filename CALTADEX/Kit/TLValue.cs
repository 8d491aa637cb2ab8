/*
 * Holds one tagged value: a Kind tag plus an untyped payload. Static factories build values, and
 * typed getters read them back, returning null when the tag does not match. inferFrom maps a
 * runtime object to the matching factory, and Parse turns text into a value of a requested kind.
 * The Comparison methods compare two values of the same kind. One shared nullValue stands for
 * absence: the nullable factories and failed parses return it instead of building a new object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using CALTADEX.ImageKit;
using System.Linq;

namespace CALTADEX.Kit
{
    public class TLValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Null is pinned to 666; the other members take 0 to 9 in declaration order, so reordering
        /// them changes their numeric values.
        /// </summary>
        public enum Kind : int
        {
            Integer,
            Real,
            String,
            Bool,
            DEP_Any,
            Dict,
            Array,
            Rect,
            Point,
            Color,
            Null = 666
        }

        /// <summary>
        /// One instance shared by every caller. Its payload is null and its kind is Null, so isnull
        /// is true and every typed getter returns null.
        /// </summary>
        static public readonly TLValue nullValue = new TLValue(Kind.Null, null);

        #region Data

        Kind _kind;
        object _value;

        #endregion

        #region Constructor etc

        /// <summary>
        /// Kind and payload are stored without checking that they agree. The getters cast by kind,
        /// so new TLValue(Kind.Integer, "x") makes intValue throw InvalidCastException.
        /// </summary>
        public TLValue(Kind kind, object initialValue = null)
        {
            _kind = kind;
            _value = initialValue;
        }

        #endregion

        #region Static API
        /// <summary>
        /// The tests run in this order, so an int stays Integer and never becomes Real. A null
        /// argument, a long, a float or a Colori matches no test and throws NotSupportedException.
        /// A TLValue[] matches IEnumerable&lt;TLValue&gt; and is copied by array.
        /// </summary>
        public static TLValue inferFrom(object obj)
        {
            if (obj is int)
                return integer((int)obj);

            if (obj is bool)
                return boolean((bool)obj);

            if (obj is double)
                return real((double)obj);

            if (obj is string)
                return str((string)obj);

            if (obj is TLValueDict)
                return dict((TLValueDict)obj);

            if (obj is IEnumerable<TLValue>)
                return array((IEnumerable<TLValue>)obj);

            if (obj is Pointi)
                return point((Pointi)obj);

            if (obj is Recti)
                return rect((Recti)obj);

            throw new NotSupportedException();
        }


        #region Instance API

        public Kind valueKind { get { return _kind; } }

        public static TLValue integer(int v) { return new TLValue (Kind.Integer, v); }
        public static TLValue boolean(bool v) { return new TLValue(Kind.Bool, v); }
        public static TLValue real(double v) { return new TLValue(Kind.Real, v); }
        public static TLValue str(string v) { return new TLValue(Kind.String, v); }
        public static TLValue dict(TLValueDict v) { return new TLValue(Kind.Dict, v); }
        public static TLValue dict() { return new TLValue(Kind.Dict, new TLValueDict()); }
        public static TLValue dict(IDictionary<string, TLValue> d) { return new TLValue(Kind.Dict, new TLValueDict(d)); }
        public static TLValue dict(IDictionary<string, object> d) { return new TLValue(Kind.Dict, new TLValueDict(d)); }
        /// <summary>
        /// ToArray takes a snapshot, so later changes to the source list do not show. The TLValue[]
        /// overload below stores the caller's array itself, so changes to it stay visible through
        /// arrayValue.
        /// </summary>
        public static TLValue array(IEnumerable<TLValue> v) { return new TLValue(Kind.Array, v.ToArray()); }
        public static TLValue array(TLValue[] v) { return new TLValue(Kind.Array, v); }

        public static TLValue rect(Recti v) { return new TLValue(Kind.Rect, v); }
        public static TLValue point(Pointi v) { return new TLValue(Kind.Point, v); }
        public static TLValue color(Colori v) { return new TLValue(Kind.Color, v); }

        // these emit nullValue if the given arg is null.
        public static TLValue integer(int? v) { return v.HasValue ? new TLValue(Kind.Integer, v) : nullValue; }
        public static TLValue real(double? v) { return v.HasValue ? new TLValue(Kind.Real, v) : nullValue; } 
        public static TLValue rect(Recti? v) { return v.HasValue ? new TLValue(Kind.Rect, v) : nullValue; }
        public static TLValue point(Pointi? v) { return v.HasValue ? new TLValue(Kind.Point, v) : nullValue; }
        public static TLValue color(Colori? v) { return v.HasValue ? new TLValue(Kind.Color, v) : nullValue; }

        /// <summary>
        /// No conversion happens between kinds: integer(5).realValue is null, not 5.0, and
        /// real(2.0).intValue is null.
        /// </summary>
        public int? intValue { get { return (_kind != Kind.Integer || _value == null) ? (int?)null : (int)_value; } }
        public bool? boolValue { get { return (_kind != Kind.Bool) ? (bool?)null : (bool)_value; } }
        public double? realValue { get { return (_kind != Kind.Real || _value == null) ? (double?)null : (double)_value; } }
        public Recti? rectValue { get { return (_kind != Kind.Rect || _value == null) ? (Recti?)null : (Recti)_value; } }
        public Pointi? pointValue { get { return (_kind != Kind.Point || _value == null) ? (Pointi?)null : (Pointi)_value; } }
        public string stringValue
        {
            get { return (_kind != Kind.String || _value == null) ? (null) : (string)_value; }
            // Assignment is allowed only when the value is already a String with a non-null
            // payload, so str(null) cannot be given text later.
            set
            {
                if (_kind != Kind.String || _value == null)
                    throw new NotSupportedException("cannot set to string, this is a " + _kind.ToString());
                _value = value;
            }
        }
        public Colori? colorValue { get { return (_kind != Kind.Color || _value == null) ? (Colori?)null : (Colori)_value; } }
        /// <summary>
        /// Returns the raw payload whatever the kind, so callers must check valueKind before
        /// casting it.
        /// </summary>
        public object value { get { return _value; } }

        public TLValueDict dictValue { get { return (_kind != Kind.Dict || _value == null) ? (null) : (TLValueDict)_value; } }
        public TLValue[] arrayValue { get { return (_kind != Kind.Array || _value == null) ? (null) : (TLValue[])_value; } }

        /// <summary>
        /// Failed parses return nullValue instead of throwing: Parse(Integer, "42") gives
        /// integer(42), but Parse(Integer, "4.2") gives nullValue. The int, double and bool
        /// TryParse calls use the current culture, so "1,5" can parse differently on different
        /// machines. String passes the input through unchanged, even when it is null. Dict and
        /// Array throw, and Null or DEP_Any fall to the default and give nullValue.
        /// </summary>
        public static TLValue Parse(Kind desiredKind, string input)
        {
            switch (desiredKind)
            {
                case Kind.Integer: int i; return int.TryParse(input, out i) ? integer(i) : nullValue;
                case Kind.Real: double d; return double.TryParse(input, out d) ? real(d) : nullValue;
                case Kind.Bool: bool b; return bool.TryParse(input, out b) ? boolean(b) : nullValue;
                case Kind.String: return str(input);
                case Kind.Rect: Recti r; return Recti.tryParse(input, out r) ? rect(r) : nullValue;
                case Kind.Point: Pointi m; return Pointi.TryParse(input, out m) ? point(m) : nullValue;
                case Kind.Color: return color(Colori.fromHTML(input));
                case Kind.Dict: case Kind.Array: throw new NotSupportedException();
                default: return nullValue;
            }
        }

        /// <summary>
        /// Different kinds give false rather than throwing, so ComparisonLess(integer(1),
        /// real(2.0)) is false. Integer and Real use lifted nullable operators, so a null payload
        /// on either side also gives false. Two Null values share a kind and reach the default
        /// branch, which throws NotSupportedException.
        /// </summary>
        public static bool ComparisonLess(TLValue l, TLValue r)
        {
            if (l._kind != r._kind)
                return false;
            switch (l._kind)
            {
                case Kind.Integer: return l.intValue < r.intValue;
                case Kind.Real: return l.realValue < r.realValue;
                case Kind.String: throw new NotImplementedException();
                default: throw new NotSupportedException();
            }
        }
        public static bool ComparisonLessEqual(TLValue l, TLValue r)
        {
            if (l._kind != r._kind)
                return false;
            switch (l._kind)
            {
                case Kind.Integer: return l.intValue <= r.intValue;
                case Kind.Real: return l.realValue <= r.realValue;
                case Kind.String: throw new NotImplementedException();
                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Equality also covers Bool and String. String uses ordinal ==, and lifted == makes two
        /// null payloads equal, so str(null) equals str(null). For Integer, 3 equals 3, but
        /// integer(3) never equals real(3.0).
        /// </summary>
        public static bool ComparisonEqual(TLValue l, TLValue r)
        {
            if (l._kind != r._kind)
                return false;
            switch (l._kind)
            {
                case Kind.Integer: return l.intValue == r.intValue;
                case Kind.Real: return l.realValue == r.realValue;
                case Kind.Bool: return l.boolValue == r.boolValue;
                case Kind.String: return l.stringValue == r.stringValue;
                default: throw new NotSupportedException();
            }
        }
        /// <summary>
        /// Same rules as ComparisonLess: a kind mismatch or a null payload gives false, and String
        /// or any other kind throws.
        /// </summary>
        public static bool ComparisonGreaterEqual(TLValue l, TLValue r)
        {
            if (l._kind != r._kind)
                return false;
            switch (l._kind)
            {
                case Kind.Integer: return l.intValue >= r.intValue;
                case Kind.Real: return l.realValue >= r.realValue;
                case Kind.String: throw new NotImplementedException();
                default: throw new NotSupportedException();
            }
        }
        public static bool ComparisonGreater(TLValue l, TLValue r)
        {
            if (l._kind != r._kind)
                return false;
            switch (l._kind)
            {
                case Kind.Integer: return l.intValue > r.intValue;
                case Kind.Real: return l.realValue > r.realValue;
                case Kind.String: throw new NotImplementedException();
                default: throw new NotSupportedException();
            }
        }

        #endregion

        /// <summary>
        /// An Integer or Real holding no value prints as an empty string, because a nullable with
        /// no value prints empty, and so does the null value; integer(5) prints "5".
        /// </summary>
        public override string ToString() {
            switch (_kind) {
            case Kind.Integer: return intValue.ToString();
            case Kind.Real: return realValue.ToString();
            case Kind.String: return stringValue;
            case Kind.Bool: return boolValue.ToString();
            case Kind.Color: return colorValue.Value.HTMLString();
            // Rect, Point, Dict, Array and Null print through their payload's own ToString. An
            // Array therefore prints its type name rather than its elements, and Null prints an
            // empty string.
            default: return value == null ? "" : value.ToString();
            }
        }

        /// <summary>
        /// Checks only the tag: a String holding a null payload is not isnull, even though
        /// stringValue returns null.
        /// </summary>
        public bool isnull { get { return _kind == Kind.Null; } }
        #endregion

        #region Implementation of INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged once for each name given, in the order given, and does nothing
        /// when no handler is subscribed.
        /// </summary>
        void emit(params string[] ps)
        {
            if (PropertyChanged != null)
                foreach (string p in ps)
                    PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
        #endregion
    }
}
