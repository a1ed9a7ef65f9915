// Stand-in for XAF BoolList and LightDictionary: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.ExpressApp.Utils
{
    // A set of keyed votes; the result is true only when every vote is true.
    public class BoolList
    {
        readonly List<string> keys = new List<string>();
        readonly Dictionary<string, bool> items = new Dictionary<string, bool>();
        readonly bool emptyValue;
        bool lastResult;
        int updateCount;
        public BoolList() : this(true) { }
        public BoolList(bool emptyValue) { this.emptyValue = emptyValue; lastResult = emptyValue; }
        public event EventHandler<EventArgs> ResultValueChanged;
        public event EventHandler<EventArgs> Changed;
        public bool this[string key]
        {
            get { bool v; return items.TryGetValue(key ?? "", out v) ? v : emptyValue; }
            set { SetItemValue(key, value); }
        }
        public int Count { get { return keys.Count; } }
        public IEnumerable<string> GetKeys() { return keys.ToArray(); }
        public bool Contains(string key) { return items.ContainsKey(key ?? ""); }
        /// <summary>
        /// This stub always combines the votes with AND, while XAF's BoolList can also be built to
        /// combine them with OR.
        /// </summary>
        public bool ResultValue { get { return keys.Count == 0 ? emptyValue : items.Values.All(v => v); } }
        public void SetItemValue(string key, bool value)
        {
            key = key ?? "";
            bool old;
            if (items.TryGetValue(key, out old) && old == value) return;
            if (!items.ContainsKey(key)) keys.Add(key);
            items[key] = value;
            RaiseChanged();
        }
        public void RemoveItem(string key)
        {
            key = key ?? "";
            if (!items.Remove(key)) return;
            keys.Remove(key);
            RaiseChanged();
        }
        public void Clear()
        {
            if (keys.Count == 0) return;
            keys.Clear(); items.Clear();
            RaiseChanged();
        }
        public void BeginUpdate() { updateCount++; }
        public void EndUpdate() { if (--updateCount == 0) RaiseChanged(); }
        void RaiseChanged()
        {
            if (updateCount > 0) return;
            if (Changed != null) Changed(this, EventArgs.Empty);
            bool r = ResultValue;
            if (r != lastResult)
            {
                lastResult = r;
                if (ResultValueChanged != null) ResultValueChanged(this, EventArgs.Empty);
            }
        }
        public static implicit operator bool(BoolList list) { return list != null && list.ResultValue; }
        public override string ToString()
        {
            return ResultValue + (keys.Count == 0 ? "" : " (" + string.Join(", ", keys.Select(k => k + "=" + items[k])) + ")");
        }
    }

    public class LightDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly List<TKey> order = new List<TKey>();
        readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();
        protected virtual void OnChanged() { }
        public int Count { get { return order.Count; } }
        public TValue this[TKey key]
        {
            get { TValue v; items.TryGetValue(key, out v); return v; }
            set { if (!items.ContainsKey(key)) order.Add(key); items[key] = value; OnChanged(); }
        }
        public void Add(TKey key, TValue value) { if (items.ContainsKey(key)) throw new ArgumentException("Key already exists: " + key); order.Add(key); items[key] = value; OnChanged(); }
        public bool ContainsKey(TKey key) { return items.ContainsKey(key); }
        public bool TryGetValue(TKey key, out TValue value) { return items.TryGetValue(key, out value); }
        public bool Remove(TKey key) { if (!items.Remove(key)) return false; order.Remove(key); OnChanged(); return true; }
        public void Clear() { if (order.Count == 0) return; order.Clear(); items.Clear(); OnChanged(); }
        public IList<TKey> Keys { get { return order.ToArray(); } }
        public IList<TValue> Values { get { return order.Select(k => items[k]).ToArray(); } }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return order.Select(k => new KeyValuePair<TKey, TValue>(k, items[k])).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
