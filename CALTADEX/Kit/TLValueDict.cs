/*
 * A string-keyed map of TLValue entries that also acts as a dynamic object, so dynamic member
 * access reads stored values. Setting a value through the indexer raises PropertyChanged with the
 * key as the property name. Constructors fill it from a TLValue dictionary, from plain values
 * converted with TLValue.inferFrom, or from an object's public properties. The typed readers, sub
 * and dynamic access all go through one lookup that turns a missing key into TLValue.nullValue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Reflection;

namespace CALTADEX.Kit
{
    public class TLValueDict : DynamicObject, INotifyPropertyChanged, IEnumerable<KeyValuePair<string, TLValue>>
    {
        Dictionary<string, TLValue> _dict;

        public TLValueDict()
        {
            _dict = new Dictionary<string, TLValue>();
        }

        public TLValueDict(IDictionary<string, TLValue> dictValues)
        {
            // The entries are copied into a new dictionary, so later adds or removes on the source
            // do not affect this one.
            _dict = new Dictionary<string, TLValue>(dictValues);
        }

        public TLValueDict(IDictionary<string, object> plainValues)
        {
            _dict = new Dictionary<string, TLValue>();
            foreach (KeyValuePair<string, object> kv in plainValues)
            {
                var k = kv.Key;
                var v = kv.Value;
                try
                {
                    TLValue tlv = TLValue.inferFrom(v);
                    // Writes go straight to the dictionary, so no PropertyChanged is raised while
                    // loading.
                    _dict[k] = tlv;
                }
                catch (NotSupportedException x)
                {
                    // The inference failure is rewrapped with the key and value text so the bad
                    // entry can be found.
                    throw new Exception("Could not infer type for: " + k + " ("
                                        + v.ToString() + ")", x);
                }
            }
        }

        public TLValueDict(object srcobj)
        {
            _dict = new Dictionary<string, TLValue>();
            var objType = srcobj.GetType();
            foreach (var prop in objType.GetProperties())
            {
                var val = prop.GetValue(srcobj, null);
                TLValue tlValue = TLValue.inferFrom(val);
                // Properties that infer to the Null kind are left out rather than stored. An
                // inference failure here is not caught and reaches the caller.
                if (tlValue.valueKind != TLValue.Kind.Null)
                {
                    this[prop.Name] = tlValue;
                }
            }
        }

        public IEnumerable<KeyValuePair<string, TLValue>> dictValues { get { return _dict; } }
        /// <summary>
        /// A missing key and a stored null value both come back as a Null-kind value; only
        /// containsValueForKey tells them apart.
        /// </summary>
        private TLValue get(string k)
        {
            if (_dict.ContainsKey(k))
            {
                return _dict[k];
            }
            return TLValue.nullValue;
        }

        public int count { get { return _dict.Count; } }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public TLValue this[string x]
        {
            get { return get(x); }
            // Adds or replaces the entry, then notifies listeners. Removal does not notify.
            set { _dict[x] = value; emit(x); }
        }

        public void removeValueForKey(string akAlignedTo)
        {
            _dict.Remove(akAlignedTo);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var tlValue = get(binder.Name);
            // Null-kind values, whether missing or stored, report failure, so the binder treats
            // them as absent members instead of yielding null.
            if (tlValue.valueKind != TLValue.Kind.Null)
            {
                result = tlValue;
                return true;
            }

            result = null;
            return false;
        }
        
        public void emit(string p)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        /// <summary>
        /// Returns the nested dictionary under the key, creating and storing an empty one when the
        /// entry is missing, Null or holds no dictionary. For example, sub("a") on an empty map
        /// stores a new empty map under "a", and a second call returns that same instance.
        /// </summary>
        public TLValueDict sub(string subCategoryName)
        {
            var subV = this[subCategoryName];
            var res = subV.valueKind == TLValue.Kind.Null ? null : subV.dictValue;
            if (res == null)
            {
                res = new TLValueDict();
                this[subCategoryName] = TLValue.dict(res);
            }

            return res;
        }

        public T enumValueForKey<T>(string key, T defaultValue = default(T)) where T : struct, IConvertible
        {
            var t = typeof(T);
            if (!t.IsEnum)
            {
                throw new NotSupportedException("T must be an enum type");
            }
            TLValue foundV = get(key);
            // Only String entries are parsed; numbers and other kinds fall back to the default. An
            // unknown name makes Enum.Parse throw.
            if (foundV.valueKind != TLValue.Kind.String)
            {
                return defaultValue;
            }
            return (T)Enum.Parse(t, foundV.stringValue);
        }

        public bool tryGet(string key, out int n, int def = 0)
        {
            TLValue foundV = get(key);
            if (foundV.valueKind == TLValue.Kind.Null)
            {
                n = def;
                return false;
            }

            // Any non-Null entry returns true, even when it holds no int, in which case n is set
            // to def.
            n = foundV.intValue.GetValueOrDefault(def);
            return true;
        }

        public bool tryGet(string key, out double n, double def = 0)
        {
            TLValue foundV = get(key);
            if (foundV.valueKind == TLValue.Kind.Null)
            {
                n = def;
                return false;
            }

            n = foundV.realValue.GetValueOrDefault(def);
            return true;
        }

        public bool tryGet(string key, out bool n, bool def = false)
        {
            TLValue foundV = get(key);
            if (foundV.valueKind == TLValue.Kind.Null)
            {
                n = def;
                return false;
            }

            n = foundV.boolValue.GetValueOrDefault(def);
            return true;
        }

        public bool containsValueForKey(string key) { return _dict.ContainsKey(key); }

        /// <summary>
        /// Enumeration yields the stored entries as they are, including any stored with the Null
        /// kind.
        /// </summary>
        public IEnumerator<KeyValuePair<string, TLValue>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, TLValue>>) _dict).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<string, TLValue>>) _dict).GetEnumerator();
        }
    }
}
