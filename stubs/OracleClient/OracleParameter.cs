// Stand-in for System.Data.OracleClient parameters (OracleParameter, OracleType, the collection): written from the callers in BeltaTia.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace System.Data.OracleClient
{
    /// <summary>
    /// Only some of the real OracleType members are listed; the real enum also has, among others,
    /// BFile, LongRaw, RowId and the interval and timestamp-with-time-zone types.
    /// </summary>
    public enum OracleType { Blob, Char, Clob, Cursor, DateTime, Double, Float, Int16, Int32, NChar, NClob, Number, NVarChar, Raw, Timestamp, VarChar }

    public sealed class OracleParameter : DbParameter
    {
        DbType _dbType = DbType.AnsiString;
        OracleType _oracleType = OracleType.VarChar;
        string _name = string.Empty;

        public OracleParameter() { }
        public OracleParameter(string name, object value) { ParameterName = name; Value = value; }
        public OracleParameter(string name, OracleType type) { ParameterName = name; OracleType = type; }

        // True once DbType or OracleType was set: the value is then sent and read back as that type.
        internal bool TypeSet { get; private set; }

        public override string ParameterName { get => _name; set => _name = value ?? string.Empty; }
        /// <summary>
        /// Setting Value never changes the type here, so a parameter built from a name and a value
        /// stays VarChar until DbType or OracleType is set; the real OracleParameter infers its
        /// type from the value.
        /// </summary>
        public override object Value { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override int Size { get; set; }
        public override bool IsNullable { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override DbType DbType
        {
            get => _dbType;
            set { _dbType = value; _oracleType = ToOracleType(value); TypeSet = true; }
        }

        public OracleType OracleType
        {
            get => _oracleType;
            set { _oracleType = value; _dbType = ToDbType(value); TypeSet = true; }
        }

        public override void ResetDbType() { _dbType = DbType.AnsiString; _oracleType = OracleType.VarChar; TypeSet = false; }

        // The name without Oracle's ':' prefix.
        internal string BareName => _name.TrimStart(':');

        internal static DbType ToDbType(OracleType t)
        {
            switch (t)
            {
                case OracleType.Number: return DbType.Decimal;
                case OracleType.Int16: return DbType.Int16;
                case OracleType.Int32: return DbType.Int32;
                case OracleType.Double: return DbType.Double;
                case OracleType.Float: return DbType.Single;
                case OracleType.DateTime: case OracleType.Timestamp: return DbType.DateTime;
                case OracleType.Blob: case OracleType.Raw: return DbType.Binary;
                case OracleType.Cursor: return DbType.Object;
                case OracleType.Char: case OracleType.NChar: return DbType.StringFixedLength;
                default: return DbType.String;
            }
        }

        static OracleType ToOracleType(DbType t)
        {
            switch (t)
            {
                case DbType.Byte: case DbType.SByte: case DbType.UInt16: case DbType.UInt32: case DbType.UInt64:
                case DbType.Int64: case DbType.Decimal: case DbType.Currency: case DbType.VarNumeric: return OracleType.Number;
                case DbType.Int16: return OracleType.Int16;
                case DbType.Int32: return OracleType.Int32;
                case DbType.Double: return OracleType.Double;
                case DbType.Single: return OracleType.Float;
                case DbType.Date: case DbType.DateTime: case DbType.DateTime2: case DbType.DateTimeOffset: return OracleType.DateTime;
                case DbType.Binary: return OracleType.Blob;
                case DbType.AnsiStringFixedLength: return OracleType.Char;
                case DbType.StringFixedLength: return OracleType.NChar;
                case DbType.String: return OracleType.NVarChar;
                default: return OracleType.VarChar;
            }
        }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        readonly List<OracleParameter> _items = new List<OracleParameter>();

        public new OracleParameter this[int index] { get => _items[index]; set => _items[index] = value; }
        public new OracleParameter this[string name] { get => (OracleParameter)GetParameter(name); set => SetParameter(name, value); }

        public OracleParameter Add(OracleParameter p) { _items.Add(p); return p; }
        public OracleParameter Add(string name, OracleType type) => Add(new OracleParameter(name, type));

        // Names match without regard to case or a leading ':', as Oracle binds them.
        internal OracleParameter Find(string name)
        {
            int i = IndexOf(name);
            return i < 0 ? null : _items[i];
        }
        internal IEnumerable<OracleParameter> Items => _items;

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;
        public override bool IsFixedSize => false;
        public override bool IsReadOnly => false;
        public override bool IsSynchronized => false;
        public override int Add(object value) { _items.Add(Cast(value)); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName)
        {
            string bare = (parameterName ?? string.Empty).TrimStart(':');
            return _items.FindIndex(p => string.Equals(p.BareName, bare, StringComparison.OrdinalIgnoreCase));
        }
        public override void Insert(int index, object value) => _items.Insert(index, Cast(value));
        public override void Remove(object value) => _items.Remove(Cast(value));
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOfOrThrow(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOfOrThrow(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = Cast(value);
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOfOrThrow(parameterName)] = Cast(value);

        int IndexOfOrThrow(string name)
        {
            int i = IndexOf(name);
            if (i < 0) throw new IndexOutOfRangeException("Parameter '" + name + "' not found in the collection.");
            return i;
        }

        static OracleParameter Cast(object value) =>
            value as OracleParameter ?? throw new InvalidCastException("Only OracleParameter objects can be added to an OracleParameterCollection.");
    }
}
