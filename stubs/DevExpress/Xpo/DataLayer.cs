// Stand-in for the XPO data layer (IDataLayer, SimpleDataLayer, XpoDefault) and the class-to-table mapping: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface IDataLayer : IDisposable
    {
        XPDictionary Dictionary { get; }
        IDataStore DataStore { get; }
        IDbConnection Connection { get; }
    }

    public class SimpleDataLayer : IDataLayer
    {
        readonly Dictionary<XPClassInfo, TableDef> tables = new Dictionary<XPClassInfo, TableDef>();
        readonly HashSet<XPClassInfo> ensured = new HashSet<XPClassInfo>();
        int rollbacks;

        public SimpleDataLayer(IDataStore provider) : this(XpoDefault.Dictionary, provider) { }
        public SimpleDataLayer(XPDictionary dictionary, IDataStore provider)
        {
            Dictionary = dictionary ?? XpoDefault.Dictionary;
            DataStore = provider;
        }

        public XPDictionary Dictionary { get; private set; }
        public IDataStore DataStore { get; private set; }
        public AutoCreateOption AutoCreateOption { get { return DataStore.AutoCreateOption; } }
        public IDbConnection Connection { get { var pg = DataStore as PostgreSqlConnectionProvider; return pg == null ? null : pg.Connection; } }
        public IDbTransaction Transaction { get { var pg = DataStore as PostgreSqlConnectionProvider; return pg == null ? null : pg.Transaction; } }
        internal DataStoreBase Store { get { return (DataStoreBase)DataStore; } }

        /// <summary>
        /// Unlike XPO's UpdateSchema, which takes a leading bool and returns a result, this one
        /// returns nothing. It creates the tables of each class given and skips those that are null
        /// or not persistent.
        /// </summary>
        public void UpdateSchema(params XPClassInfo[] classes)
        {
            foreach (var ci in classes) if (ci != null && ci.IsPersistent) { EnsureCore(ci); ensured.Add(ci); }
        }

        // Creates the table, missing columns and link tables of a class the first time the layer meets it.
        internal void Ensure(XPClassInfo ci)
        {
            if (rollbacks != Store.RollbackCount) { ensured.Clear(); rollbacks = Store.RollbackCount; }
            if (ensured.Contains(ci)) return;
            ensured.Add(ci);
            if (AutoCreateOption == AutoCreateOption.SchemaOnly || AutoCreateOption == AutoCreateOption.DatabaseAndSchema || DataStore is DataSetDataStore)
                EnsureCore(ci);
        }
        void EnsureCore(XPClassInfo ci)
        {
            Store.EnsureTable(Table(ci));
            if (ci.IsIntermediate) return;
            foreach (var m in ci.Members.Where(m => m.IsManyToMany)) Store.EnsureTable(Table(m.IntermediateClass));
        }

        internal TableDef Table(XPClassInfo ci)
        {
            lock (tables)
            {
                TableDef t;
                if (!tables.TryGetValue(ci, out t)) tables[ci] = t = BuildTable(ci);
                return t;
            }
        }

        static TableDef BuildTable(XPClassInfo ci)
        {
            var key = ci.KeyProperty;
            if (key == null) throw new InvalidOperationException("No key member in " + ci.FullName);
            var t = new TableDef { Name = ci.TableName, HasObjectType = !ci.IsIntermediate };
            foreach (var m in ci.PersistentProperties)
            {
                var c = new ColumnDef { Name = m.MappingField, Type = XpoStorage.StorageType(m), Size = m.MappingFieldSize, Key = m == key };
                t.Columns.Add(c);
                if (c.Key) t.KeyColumn = c;
                var ix = (IndexedAttribute)m.FindAttributeInfo(typeof(IndexedAttribute));
                if (ix == null) continue;
                var cols = new List<string> { m.MappingField };
                if (!string.IsNullOrEmpty(ix.AdditionalFields))
                    foreach (var f in ix.AdditionalFields.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0))
                    {
                        var fm = ci.FindMember(f);
                        cols.Add(fm != null ? fm.MappingField : f);
                    }
                t.Indexes.Add(new IndexDef { Columns = cols.ToArray(), Unique = ix.Unique, Name = ix.Name ?? ("ix_" + t.Name + "_" + string.Join("_", cols)) });
            }
            t.AutoKey = key.IsAutoGenerate && (t.KeyColumn.Type == typeof(int) || t.KeyColumn.Type == typeof(long));
            return t;
        }

        public void Dispose() { Store.Dispose(); }
    }

    public static class XpoDefault
    {
        static readonly XPDictionary dictionary = new XPDictionary();
        static Session session;
        public static XPDictionary Dictionary { get { return dictionary; } }
        public static IDataLayer DataLayer { get; set; }
        public static string ConnectionString { get; set; }
        public static Session Session
        {
            get { return session ?? (session = new Session(DataLayer)); }
            set { session = value; }
        }
        public static IDataStore GetConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            // Unlike XPO, which picks the provider named by the XpoProvider part of the connection
            // string, this always builds a PostgreSqlConnectionProvider, whatever that part names.
            return new PostgreSqlConnectionProvider(connectionString, autoCreateOption);
        }
        // One data layer (one connection) per database in the process, whatever the number of applications started.
        static readonly Dictionary<string, IDataLayer> dataLayers = new Dictionary<string, IDataLayer>();
        /// <summary>
        /// Unlike XPO, which builds a new data layer on every call, this returns the layer already
        /// cached for the same connection string, so the autoCreateOption of later calls with that
        /// string has no effect. The three-argument overload below does not cache.
        /// </summary>
        public static IDataLayer GetDataLayer(string connectionString, AutoCreateOption autoCreateOption)
        {
            lock (dataLayers)
            {
                IDataLayer layer;
                if (!dataLayers.TryGetValue(connectionString, out layer))
                    dataLayers[connectionString] = layer = new SimpleDataLayer(Dictionary, GetConnectionProvider(connectionString, autoCreateOption));
                return layer;
            }
        }
        public static IDataLayer GetDataLayer(string connectionString, XPDictionary dictionary, AutoCreateOption autoCreateOption)
        {
            return new SimpleDataLayer(dictionary, GetConnectionProvider(connectionString, autoCreateOption));
        }
    }

    // Member values to and from what a column holds: enums as int, references as the referenced key.
    internal static class XpoStorage
    {
        public static Type StorageType(XPMemberInfo m)
        {
            if (m.ReferenceType != null)
            {
                var k = m.ReferenceType.KeyProperty;
                return k == null ? typeof(int) : StorageType(k);
            }
            var t = Nullable.GetUnderlyingType(m.MemberType) ?? m.MemberType;
            return t.IsEnum ? typeof(int) : t;
        }

        public static object ToStore(XPMemberInfo m, object value)
        {
            if (value == null) return null;
            var o = value as XPBaseObject;
            if (o != null) return KeyOf(o);
            if (value is Enum) return Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return value;
        }

        public static object FromStore(Type target, object raw)
        {
            var u = Nullable.GetUnderlyingType(target) ?? target;
            if (raw == null || raw is DBNull) return u != target || !target.IsValueType ? null : Activator.CreateInstance(target);
            if (u.IsEnum) return Enum.ToObject(u, Convert.ToInt32(raw, CultureInfo.InvariantCulture));
            if (u.IsInstanceOfType(raw)) return raw;
            var s = raw as string;
            if (u == typeof(char)) return s != null && s.Length > 0 ? s[0] : Convert.ToChar(raw);
            if (u == typeof(Guid)) return s != null ? Guid.Parse(s) : (object)raw;
            if (u == typeof(TimeSpan)) return s != null ? TimeSpan.Parse(s, CultureInfo.InvariantCulture) : (object)raw;
            if (u == typeof(bool) && s != null) return bool.Parse(s);
            return Convert.ChangeType(raw, u, CultureInfo.InvariantCulture);
        }

        // Key value of an object as stored (a reference key gives the referenced object's key).
        public static object KeyOf(XPBaseObject o)
        {
            var k = o.ClassInfo.KeyProperty;
            if (k == null) return null;
            object v = k.IsDelayed ? null : k.GetValue(o);
            return ToStore(k, v);
        }

        public static object NormalizeKey(XPClassInfo ci, object key)
        {
            var o = key as XPBaseObject;
            if (o != null) return KeyOf(o);
            var k = ci.KeyProperty;
            return key == null || k == null ? key : FromStore(StorageType(k), key);
        }

        public static bool IsEmptyKey(object key)
        {
            if (key == null) return true;
            if (key is Guid) return (Guid)key == Guid.Empty;
            if (key is string) return (string)key == "";
            switch (Type.GetTypeCode(key.GetType()))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32: case TypeCode.UInt32:
                case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Decimal: case TypeCode.Double: case TypeCode.Single:
                    return Convert.ToDecimal(key, CultureInfo.InvariantCulture) == 0;
                default: return false;
            }
        }
    }
}
