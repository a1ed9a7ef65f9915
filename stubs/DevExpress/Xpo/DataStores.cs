// Stand-in for the XPO data stores (PostgreSQL through Npgsql, DataSet in memory): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;

namespace DevExpress.Xpo.DB
{
    public interface IDataStore { AutoCreateOption AutoCreateOption { get; } }
}

namespace DevExpress.Xpo.DB.Exceptions
{
    public class UnableToOpenDatabaseException : Exception
    {
        public UnableToOpenDatabaseException(string database, Exception innerException)
            : base("Unable to open database '" + database + "': " + innerException.Message, innerException) { }
    }
}

namespace DevExpress.Xpo.DB.Helpers
{
    internal sealed class ColumnDef
    {
        public string Name; public Type Type; public int Size; public bool Key;
    }
    internal sealed class IndexDef { public string Name; public string[] Columns; public bool Unique; }
    internal sealed class TableDef
    {
        public string Name;
        public bool HasObjectType;
        public bool AutoKey;
        public ColumnDef KeyColumn;
        public readonly List<ColumnDef> Columns = new List<ColumnDef>();
        public readonly List<IndexDef> Indexes = new List<IndexDef>();
    }

    // What a session needs from a store: tables, rows as name -> value, keys and the named counters.
    public abstract class DataStoreBase : IDataStore, IDisposable
    {
        public AutoCreateOption AutoCreateOption { get; protected set; }
        internal abstract string Ident(string name);
        internal abstract void EnsureTable(TableDef table);
        internal abstract List<Dictionary<string, object>> Select(TableDef table, IDictionary<string, object> where, ICollection<string> objectTypes);
        internal abstract void Insert(TableDef table, Dictionary<string, object> values);
        internal abstract void Update(TableDef table, object keyValue, Dictionary<string, object> values);
        internal abstract void Delete(TableDef table, Dictionary<string, object> where);
        internal abstract object NextKey(TableDef table);
        internal abstract void Begin();
        internal abstract void Commit();
        internal abstract void Rollback();
        internal abstract int NextSequencerValue(string name);
        internal string ObjectTypeColumn { get { return Ident("ObjectType"); } }
        internal int RollbackCount;
        public virtual void Dispose() { }
    }
}

namespace DevExpress.Xpo.DB
{
    using DevExpress.Xpo.DB.Exceptions;
    using DevExpress.Xpo.DB.Helpers;

    public class PostgreSqlConnectionProvider : DataStoreBase
    {
        readonly Dictionary<string, HashSet<string>> knownColumns = new Dictionary<string, HashSet<string>>();
        int depth;

        /// <summary>
        /// Unlike XPO's provider, which is built from an IDbConnection, this takes a connection
        /// string, drops its XpoProvider parts and opens an Npgsql connection of its own. With
        /// DatabaseAndSchema, a missing database (SQLSTATE 3D000) is first created through the
        /// postgres database and then opened. Other Npgsql or socket failures become
        /// UnableToOpenDatabaseException.
        /// </summary>
        public PostgreSqlConnectionProvider(string connectionString, AutoCreateOption autoCreateOption)
        {
            AutoCreateOption = autoCreateOption;
            ConnectionString = string.Join(";", (connectionString ?? "").Split(';')
                .Where(p => p.Trim().Length > 0 && !p.Trim().StartsWith("XpoProvider", StringComparison.OrdinalIgnoreCase)));
            var b = new NpgsqlConnectionStringBuilder(ConnectionString);
            Connection = new NpgsqlConnection(ConnectionString);
            try { Connection.Open(); }
            catch (PostgresException e) when (e.SqlState == "3D000" && autoCreateOption == AutoCreateOption.DatabaseAndSchema)
            {
                string db = b.Database;
                b.Database = "postgres";
                using (var c = new NpgsqlConnection(b.ConnectionString))
                {
                    c.Open();
                    using (var cmd = new NpgsqlCommand("create database \"" + db.Replace("\"", "\"\"") + "\"", c)) cmd.ExecuteNonQuery();
                }
                Connection = new NpgsqlConnection(ConnectionString);
                Connection.Open();
            }
            catch (Exception e) when (e is NpgsqlException || e is System.Net.Sockets.SocketException)
            {
                throw new UnableToOpenDatabaseException(b.Database, e);
            }
        }

        public string ConnectionString { get; private set; }
        public NpgsqlConnection Connection { get; private set; }
        public NpgsqlTransaction Transaction { get; private set; }

        internal override string Ident(string name) { return name.ToLowerInvariant(); }
        static string Q(string name) { return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\""; }

        NpgsqlCommand Command(string sql, params object[] args)
        {
            var cmd = new NpgsqlCommand(sql, Connection, Transaction);
            for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, ToDb(args[i]));
            return cmd;
        }
        static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is char) return v.ToString();
            if (v is byte) return (short)(byte)v;
            if (v is sbyte || v is ushort) return Convert.ToInt32(v);
            if (v is uint) return Convert.ToInt64(v);
            if (v is ulong) return Convert.ToDecimal(v);
            return v;
        }
        static string SqlType(ColumnDef c)
        {
            var t = c.Type;
            if (t == typeof(int) || t == typeof(ushort) || t == typeof(sbyte)) return "integer";
            if (t == typeof(long) || t == typeof(uint)) return "bigint";
            if (t == typeof(short) || t == typeof(byte)) return "smallint";
            if (t == typeof(bool)) return "boolean";
            if (t == typeof(decimal)) return "numeric(28,8)";
            if (t == typeof(ulong)) return "numeric(20,0)";
            if (t == typeof(double)) return "double precision";
            if (t == typeof(float)) return "real";
            if (t == typeof(DateTime)) return "timestamp";
            if (t == typeof(Guid)) return "uuid";
            if (t == typeof(byte[])) return "bytea";
            if (t == typeof(char)) return "varchar(1)";
            if (t == typeof(TimeSpan)) return "interval";
            return c.Size <= 0 || c.Size > 4000 ? "text" : "varchar(" + c.Size + ")";
        }
        string SequenceName(TableDef t) { return Ident(t.Name + "_" + t.KeyColumn.Name + "_seq"); }

        internal override void EnsureTable(TableDef t)
        {
            HashSet<string> cols;
            if (!knownColumns.TryGetValue(t.Name, out cols))
            {
                cols = new HashSet<string>();
                bool isView = false;
                using (var cmd = Command("select c.column_name, t.table_type from information_schema.columns c join information_schema.tables t"
                    + " on t.table_schema = c.table_schema and t.table_name = c.table_name where c.table_schema = current_schema() and c.table_name = @p0", Ident(t.Name)))
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) { cols.Add(r.GetString(0)); isView = r.GetString(1) == "VIEW"; }
                if (isView) { knownColumns[t.Name] = null; return; }
                if (cols.Count == 0)
                {
                    var defs = new List<string>();
                    if (t.HasObjectType) defs.Add(Q(ObjectTypeColumn) + " varchar(255)");
                    foreach (var c in t.Columns) defs.Add(Q(c.Name) + " " + SqlType(c) + (c.Key ? " primary key" : ""));
                    using (var cmd = Command("create table if not exists " + Q(t.Name) + " (" + string.Join(", ", defs) + ")")) cmd.ExecuteNonQuery();
                    foreach (var ix in t.Indexes) CreateIndex(t, ix);
                    if (t.HasObjectType) cols.Add(ObjectTypeColumn);
                    foreach (var c in t.Columns) cols.Add(Ident(c.Name));
                }
                if (t.AutoKey)
                {
                    string seq = SequenceName(t);
                    using (var cmd = Command("create sequence if not exists " + Q(seq))) cmd.ExecuteNonQuery();
                    using (var cmd = Command("select setval(@p0, m) from (select max(" + Q(t.KeyColumn.Name) + ") m from " + Q(t.Name)
                        + ") x where m is not null and m >= (select last_value from " + Q(seq) + ")", seq)) cmd.ExecuteNonQuery();
                }
                knownColumns[t.Name] = cols;
            }
            if (cols == null) return;
            if (t.HasObjectType && !cols.Contains(ObjectTypeColumn))
            {
                using (var cmd = Command("alter table " + Q(t.Name) + " add column " + Q(ObjectTypeColumn) + " varchar(255)")) cmd.ExecuteNonQuery();
                cols.Add(ObjectTypeColumn);
            }
            foreach (var c in t.Columns.Where(c => !cols.Contains(Ident(c.Name))))
            {
                using (var cmd = Command("alter table " + Q(t.Name) + " add column " + Q(c.Name) + " " + SqlType(c))) cmd.ExecuteNonQuery();
                cols.Add(Ident(c.Name));
                foreach (var ix in t.Indexes.Where(i => i.Columns[0] == c.Name)) CreateIndex(t, ix);
            }
        }
        void CreateIndex(TableDef t, IndexDef ix)
        {
            using (var cmd = Command("create " + (ix.Unique ? "unique " : "") + "index if not exists " + Q(ix.Name) + " on " + Q(t.Name)
                + " (" + string.Join(", ", ix.Columns.Select(Q)) + ")")) cmd.ExecuteNonQuery();
        }

        internal override List<Dictionary<string, object>> Select(TableDef t, IDictionary<string, object> where, ICollection<string> objectTypes)
        {
            var conds = new List<string>();
            var args = new List<object>();
            if (where != null) foreach (var w in where) { conds.Add(Q(w.Key) + " = @p" + args.Count); args.Add(w.Value); }
            if (objectTypes != null && t.HasObjectType) { conds.Add(Q(ObjectTypeColumn) + " = any(@p" + args.Count + ")"); args.Add(objectTypes.ToArray()); }
            string sql = "select * from " + Q(t.Name) + (conds.Count > 0 ? " where " + string.Join(" and ", conds) : "")
                + (t.KeyColumn != null ? " order by " + Q(t.KeyColumn.Name) : "");
            var rows = new List<Dictionary<string, object>>();
            using (var cmd = Command(sql, args.ToArray()))
            using (var r = cmd.ExecuteReader())
                while (r.Read())
                {
                    var row = new Dictionary<string, object>();
                    for (int i = 0; i < r.FieldCount; i++) row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
                    rows.Add(row);
                }
            return rows;
        }

        internal override void Insert(TableDef t, Dictionary<string, object> values)
        {
            var names = values.Keys.ToList();
            using (var cmd = Command("insert into " + Q(t.Name) + " (" + string.Join(", ", names.Select(Q)) + ") values ("
                + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")", names.Select(n => values[n]).ToArray())) cmd.ExecuteNonQuery();
        }

        internal override void Update(TableDef t, object keyValue, Dictionary<string, object> values)
        {
            var names = values.Keys.Where(n => n != t.KeyColumn.Name).ToList();
            if (names.Count == 0) return;
            var args = names.Select(n => values[n]).Concat(new[] { keyValue }).ToArray();
            using (var cmd = Command("update " + Q(t.Name) + " set " + string.Join(", ", names.Select((n, i) => Q(n) + " = @p" + i))
                + " where " + Q(t.KeyColumn.Name) + " = @p" + names.Count, args)) cmd.ExecuteNonQuery();
        }

        internal override void Delete(TableDef t, Dictionary<string, object> where)
        {
            var names = where.Keys.ToList();
            using (var cmd = Command("delete from " + Q(t.Name) + " where " + string.Join(" and ", names.Select((n, i) => Q(n) + " = @p" + i)),
                names.Select(n => where[n]).ToArray())) cmd.ExecuteNonQuery();
        }

        internal override object NextKey(TableDef t)
        {
            // Past every key already stored, also those written with an explicit key or by the LIMS procedures.
            using (var cmd = Command("select setval(@p0, greatest(nextval(@p0), coalesce((select max(" + Q(t.KeyColumn.Name) + ") from " + Q(t.Name) + "), 0) + 1))", SequenceName(t)))
                return Convert.ChangeType(cmd.ExecuteScalar(), t.KeyColumn.Type);
        }

        internal override void Begin() { if (depth++ == 0) Transaction = Connection.BeginTransaction(); }
        internal override void Commit()
        {
            if (depth == 0 || --depth > 0) return;
            var tx = Transaction; Transaction = null; tx.Commit();
        }
        internal override void Rollback()
        {
            if (depth == 0) return;
            depth = 0;
            var tx = Transaction; Transaction = null;
            knownColumns.Clear();
            RollbackCount++;
            tx.Rollback();
        }

        // Named counters on a connection of their own, so a number is never given twice nor rolled back.
        internal override int NextSequencerValue(string name)
        {
            using (var c = new NpgsqlConnection(ConnectionString))
            {
                c.Open();
                using (var cmd = new NpgsqlCommand("create table if not exists xpsequencer (name varchar(255) primary key, value integer not null)", c)) cmd.ExecuteNonQuery();
                using (var cmd = new NpgsqlCommand("insert into xpsequencer (name, value) values (@n, 1) on conflict (name) do update set value = xpsequencer.value + 1 returning value", c))
                {
                    cmd.Parameters.AddWithValue("n", name);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        public override void Dispose() { Connection.Dispose(); }
    }

}

namespace DevExpress.Xpo
{
    using DevExpress.Xpo.DB;
    using DevExpress.Xpo.DB.Helpers;

    // In DevExpress.Xpo: its caller (VC_Role_DetailView) imports only that namespace.
    public class DataSetDataStore : DataStoreBase
    {
        readonly Dictionary<string, int> counters = new Dictionary<string, int>();

        /// <summary>
        /// XPO itself declares DataSetDataStore in DevExpress.Xpo.DB, not in DevExpress.Xpo.
        /// </summary>
        public DataSetDataStore(DataSet data, AutoCreateOption autoCreateOption) { Data = data; AutoCreateOption = autoCreateOption; }
        public DataSet Data { get; private set; }

        internal override string Ident(string name) { return name; }

        internal override void EnsureTable(TableDef t)
        {
            var table = Data.Tables[t.Name] ?? Data.Tables.Add(t.Name);
            if (t.HasObjectType && !table.Columns.Contains(ObjectTypeColumn)) table.Columns.Add(ObjectTypeColumn, typeof(string));
            foreach (var c in t.Columns)
                if (!table.Columns.Contains(c.Name)) table.Columns.Add(c.Name, c.Type);
        }

        static bool Same(object a, object b)
        {
            if (a == null || b == null) return a == null && b == null;
            return a.Equals(b) || a.ToString() == b.ToString();
        }
        IEnumerable<DataRow> Rows(TableDef t)
        {
            var table = Data.Tables[t.Name];
            return table == null ? Enumerable.Empty<DataRow>() : table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).ToList();
        }
        static object Get(DataRow r, string column) { var v = r[column]; return v is DBNull ? null : v; }

        internal override List<Dictionary<string, object>> Select(TableDef t, IDictionary<string, object> where, ICollection<string> objectTypes)
        {
            var result = new List<Dictionary<string, object>>();
            foreach (var r in Rows(t))
            {
                if (where != null && !where.All(w => Same(Get(r, w.Key), w.Value))) continue;
                if (objectTypes != null && t.HasObjectType && !objectTypes.Contains(Get(r, ObjectTypeColumn) as string)) continue;
                var row = new Dictionary<string, object>();
                foreach (DataColumn c in r.Table.Columns) row[c.ColumnName] = Get(r, c.ColumnName);
                result.Add(row);
            }
            return result;
        }
        internal override void Insert(TableDef t, Dictionary<string, object> values)
        {
            var table = Data.Tables[t.Name];
            var row = table.NewRow();
            foreach (var kv in values) row[kv.Key] = kv.Value ?? DBNull.Value;
            table.Rows.Add(row);
        }
        internal override void Update(TableDef t, object keyValue, Dictionary<string, object> values)
        {
            foreach (var r in Rows(t).Where(r => Same(Get(r, t.KeyColumn.Name), keyValue)))
                foreach (var kv in values) r[kv.Key] = kv.Value ?? DBNull.Value;
        }
        internal override void Delete(TableDef t, Dictionary<string, object> where)
        {
            foreach (var r in Rows(t).Where(r => where.All(w => Same(Get(r, w.Key), w.Value))))
                r.Table.Rows.Remove(r);
        }
        internal override object NextKey(TableDef t)
        {
            int last;
            counters.TryGetValue(t.Name, out last);
            foreach (var r in Rows(t)) { var v = Get(r, t.KeyColumn.Name); if (v != null) last = Math.Max(last, Convert.ToInt32(v)); }
            counters[t.Name] = last + 1;
            return Convert.ChangeType(last + 1, t.KeyColumn.Type);
        }
        internal override void Begin() { }
        internal override void Commit() { }
        internal override void Rollback() { }
        internal override int NextSequencerValue(string name)
        {
            int v;
            counters.TryGetValue("\u0001" + name, out v);
            counters["\u0001" + name] = ++v;
            return v;
        }
    }
}
