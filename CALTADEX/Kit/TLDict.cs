/*
 * A string-keyed property bag usable both through an indexer and through C# dynamic member and
 * index syntax. Writes through the indexer, dynamic members, dynamic indexes and the copy
 * constructors go through @set. @set calls willChange with the key and new value before storing,
 * and afterwards raises PropertyChanged named after the key. set_quietly, @remove and the
 * dictionary exposed by values change contents with no callback or event. Typed readers cast the
 * stored object, so a value of the wrong type throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;

namespace CALTADEX.Kit
{
    public class TLDict : DynamicObject, INotifyPropertyChanged
    {
        public Action<string, object> willChange;

        Dictionary<string, object> _goddamnItems = new Dictionary<string, object>();

        public TLDict()
        {
        }

        public override string ToString()
        {
            return string.Format("{0} {1}", base.ToString(), GetHashCode());
        }

        /// <summary>
        /// Sources are applied in order and later ones overwrite earlier keys; a TLDict contributes
        /// its entries, any other object its public properties read by reflection.
        /// </summary>
        public TLDict(params object[] srcobjs)
        {
            foreach (var src in srcobjs)
            {
                var srcDict = src as TLDict;
                if (srcDict != null)
                {
                    foreach (var key in srcDict.keys)
                        this[key] = srcDict[key];
                }
                else
                {
                    foreach (var prop in src.GetType().GetProperties())
                        this[prop.Name] = prop.GetValue(src, null);
                }
            }
        }

        public TLDict(IEnumerable<Tuple<string, object>> vals)
        {
            foreach (var v in vals)
                this[v.Item1] = v.Item2;
        }

        public TLDict(IEnumerable<KeyValuePair<string, object>> vals)
        {
            foreach (var v in vals)
                this[v.Key] = v.Value;
        }

        public TLDict(IEnumerable<KeyValuePair<string, string>> vals)
        {
            foreach (var v in vals)
                this[v.Key] = v.Value;
        }

        public IEnumerable<string> keys
        {
            get { return _goddamnItems.Keys; }
        }

        public void emit(string p)
        {
            emit(new[] { p });
        }

        public void emit(params string[] props)
        {
            if (PropertyChanged != null)
            {
                foreach (var p in props)
                    PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        public T objectForKey<T>(string name) where T : class
        {
            var v = @get(name);
            return v == null ? default(T) : (T)v;
        }

        public T? valueForKey<T>(string name) where T : struct
        {
            var v = @get(name);
            // Null both when the key is absent and when it holds null.
            return v == null ? default(T?) : (T)v;
        }

        public T valueOrDefault<T>(string key, T def) where T : struct
        {
            return contains(key) ? (T)@get(key) : def;
        }

        protected bool ContainsKey(string key)
        {
            return _goddamnItems.ContainsKey(key);
        }

        protected object @get(string key)
        {
            return _goddamnItems.ContainsKey(key) ? _goddamnItems[key] : null;
        }

        protected void @set(string key, object val)
        {
            // Runs before the store, so the callback still sees the previous value through the
            // indexer.
            willChange?.Invoke(key, val);
            _goddamnItems[key] = val;
            // Raised on every write, even when the new value equals the old one.
            emit(key);
        }

        public void set_quietly(string key, object newValue)
        {
            _goddamnItems[key] = newValue;
        }

        public object this[string key]
        {
            get { return @get(key); }
            set { @set(key, (dynamic)value); }
        }

        public void @remove(string key)
        {
            if (_goddamnItems.ContainsKey(key))
                _goddamnItems.Remove(key);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // Absent keys read as null instead of failing the dynamic binding.
            result = _goddamnItems.ContainsKey(binder.Name) ? _goddamnItems[binder.Name] : null;
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            @set(binder.Name, value);
            return true;
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            foreach (var index in indexes)
            {
                // Non-string indexes are ignored; each string index receives the same value.
                var key = index as string;
                if (key != null)
                    @set(key, value);
            }
            return true;
        }

        public bool contains(string key)
        {
            return _goddamnItems.ContainsKey(key);
        }

        public bool contains<T>(string key)
        {
            // A key holding null fails this test because null is not T.
            return _goddamnItems.ContainsKey(key) && _goddamnItems[key] is T;
        }

        public TLDict sub(string v)
        {
            // Creates, stores (with notification) and returns an empty nested TLDict on first use;
            // if the key holds some other type, the as cast gives null.
            if (!ContainsKey(v))
                this[v] = new TLDict();
            return this[v] as TLDict;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IDictionary<string, object> values
        {
            get { return _goddamnItems; }
        }

        public int count
        {
            get { return _goddamnItems.Count; }
        }

        internal T make<T>() where T : new()
        {
            object result = new T();
            foreach (var prop in result.GetType().GetProperties())
            {
                // Only public setters whose names match a stored key are filled; other properties
                // keep the values new T() gave them.
                if (prop.SetMethod != null && prop.SetMethod.IsPublic && contains(prop.Name))
                    prop.SetValue(result, @get(prop.Name));
            }
            return (T)result;
        }
    }
}
