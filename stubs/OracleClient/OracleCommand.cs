// Stand-in for System.Data.OracleClient.OracleCommand: runs the given Oracle SQL on PostgreSQL through Npgsql; written from the callers in BeltaTia.
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleCommand : DbCommand
    {
        static readonly Regex ReturningInto = new Regex(
            @"(\breturning\b.+?)\binto\s+(@p\d+(?:\s*,\s*@p\d+)*)\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        readonly OracleParameterCollection _parameters = new OracleParameterCollection();
        string _text = string.Empty;
        CommandType _type = CommandType.Text;

        public OracleCommand() { }
        public OracleCommand(string commandText) { CommandText = commandText; }
        public OracleCommand(string commandText, OracleConnection connection) : this(commandText) { Connection = connection; }
        public OracleCommand(string commandText, OracleConnection connection, OracleTransaction transaction) : this(commandText, connection) { Transaction = transaction; }

        public override string CommandText { get => _text; set => _text = value ?? string.Empty; }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType
        {
            get => _type;
            set
            {
                if (value != CommandType.Text && value != CommandType.StoredProcedure) throw new ArgumentOutOfRangeException(nameof(value));
                _type = value;
            }
        }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleTransaction Transaction { get; set; }
        public new OracleParameterCollection Parameters => _parameters;
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new OracleParameter CreateParameter() => new OracleParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();
        /// <summary>
        /// Cancel does nothing in this stub. OracleClient's Cancel tries to stop the command that
        /// is running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            int affected;
            Run(false, out affected);
            return affected;
        }

        public override object ExecuteScalar()
        {
            int affected;
            return Run(true, out affected);
        }

        // A stored procedure's reader is the row of its function call, outputs unread.
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // With OracleClient, a procedure's REF CURSOR outputs come back as the reader's result
            // sets, and its other outputs are set once the reader is closed. Here the reader is
            // the single row of the function call and no parameter is filled.
            List<OracleParameter> outputs;
            return Build(out outputs).ExecuteReader(behavior);
        }

        // Runs the statement; fills the output parameters from the first returned row
        // (procedure outputs, or 'returning ... into'); returns the first column when asked.
        object Run(bool scalar, out int affected)
        {
            List<OracleParameter> outputs;
            using (NpgsqlCommand cmd = Build(out outputs))
            {
                if (outputs == null && _type == CommandType.Text)
                {
                    if (scalar) { affected = -1; return cmd.ExecuteScalar(); }
                    affected = cmd.ExecuteNonQuery();
                    return null;
                }
                object first = null;
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    if (r.Read())
                    {
                        first = r.GetValue(0);
                        ReadOutputs(r, outputs);
                    }
                    else if (_type == CommandType.StoredProcedure)
                        throw new InvalidOperationException("Procedure " + _text + " returned no row.");
                    while (r.Read()) { }
                    r.Close();
                    affected = _type == CommandType.StoredProcedure ? -1 : r.RecordsAffected;
                }
                return _type == CommandType.StoredProcedure && scalar ? first : null;
            }
        }

        NpgsqlCommand Build(out List<OracleParameter> outputs)
        {
            if (Connection == null) throw new InvalidOperationException("The command has no connection.");
            var cmd = new NpgsqlCommand { Connection = Connection.NpgsqlConnection, CommandTimeout = CommandTimeout };
            if (Transaction != null && Transaction.NpgsqlTransaction.Connection != null) cmd.Transaction = Transaction.NpgsqlTransaction;
            if (_type == CommandType.StoredProcedure) cmd.CommandText = BuildCall(cmd, out outputs);
            else cmd.CommandText = BuildText(cmd, out outputs);
            return cmd;
        }

        // PKG.PROC -> select * from pkg.proc(name => value, ...): Input and InputOutput go in by name,
        // Output, ReturnValue and cursors are read back from the row.
        string BuildCall(NpgsqlCommand cmd, out List<OracleParameter> outputs)
        {
            outputs = new List<OracleParameter>();
            var sql = new StringBuilder("select * from ").Append(_text.Trim()).Append('(');
            int n = 0;
            foreach (OracleParameter p in _parameters.Items)
            {
                bool cursor = p.TypeSet && p.OracleType == OracleType.Cursor;
                if (p.Direction != ParameterDirection.Input) outputs.Add(p);
                if (cursor || (p.Direction != ParameterDirection.Input && p.Direction != ParameterDirection.InputOutput)) continue;
                if (n > 0) sql.Append(", ");
                sql.Append(p.BareName.ToLowerInvariant()).Append(" => @p").Append(n);
                cmd.Parameters.Add(ToNpgsql(p, "p" + n));
                n++;
            }
            return sql.Append(')').ToString();
        }

        // Oracle ':name' placeholders -> '@pN' (string literals, quoted names, comments, '::' and ':=' left alone);
        // a trailing 'returning x into :a' keeps 'returning x' and fills :a from the row.
        string BuildText(NpgsqlCommand cmd, out List<OracleParameter> outputs)
        {
            outputs = null;
            var names = new List<string>();
            var sql = new StringBuilder(_text.Length);
            string s = _text;
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\'' || c == '"')
                {
                    int end = s.IndexOf(c, i + 1);
                    while (end > 0 && end + 1 < s.Length && s[end + 1] == c) end = s.IndexOf(c, end + 2);
                    if (end < 0) end = s.Length - 1;
                    sql.Append(s, i, end - i + 1); i = end;
                }
                else if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    int end = s.IndexOf('\n', i); if (end < 0) end = s.Length - 1;
                    sql.Append(s, i, end - i + 1); i = end;
                }
                else if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int end = s.IndexOf("*/", i + 2, StringComparison.Ordinal); end = end < 0 ? s.Length - 1 : end + 1;
                    sql.Append(s, i, end - i + 1); i = end;
                }
                else if (c == ':' && i + 1 < s.Length && (s[i + 1] == ':' || s[i + 1] == '='))
                {
                    sql.Append(c).Append(s[i + 1]); i++;
                }
                else if (c == ':' && i + 1 < s.Length && (char.IsLetterOrDigit(s[i + 1]) || s[i + 1] == '_'))
                {
                    int end = i + 1;
                    while (end < s.Length && (char.IsLetterOrDigit(s[end]) || s[end] == '_' || s[end] == '$' || s[end] == '#')) end++;
                    string name = s.Substring(i + 1, end - i - 1);
                    int k = names.FindIndex(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
                    if (k < 0) { k = names.Count; names.Add(name); }
                    sql.Append("@p").Append(k); i = end - 1;
                }
                else sql.Append(c);
            }

            string text = sql.ToString();
            var into = new HashSet<int>();
            Match m = ReturningInto.Match(text);
            if (m.Success)
            {
                outputs = new List<OracleParameter>();
                foreach (string ph in m.Groups[2].Value.Split(','))
                {
                    int k = int.Parse(ph.Trim().Substring(2));
                    into.Add(k);
                    outputs.Add(Bound(names[k]));
                }
                text = text.Substring(0, m.Index) + m.Groups[1].Value.TrimEnd();
            }
            for (int k = 0; k < names.Count; k++)
                if (!into.Contains(k)) cmd.Parameters.Add(ToNpgsql(Bound(names[k]), "p" + k));
            return text;
        }

        OracleParameter Bound(string name)
        {
            OracleParameter p = _parameters.Find(name);
            // A variable that has not been bound fails here with an InvalidOperationException
            // before anything is sent. OracleClient reports ORA-01008 from the server as an
            // OracleException.
            if (p == null) throw new InvalidOperationException("ORA-01008: not all variables bound (:" + name + ").");
            return p;
        }

        static NpgsqlParameter ToNpgsql(OracleParameter p, string name)
        {
            var np = new NpgsqlParameter(name, p.Value ?? DBNull.Value);
            if (p.TypeSet) np.DbType = p.DbType;
            return np;
        }

        // Output values by column name (lower-cased, no ':'); in 'returning ... into' order otherwise.
        // A ReturnValue takes the first column no output names; cursors nobody reads stay DBNull.
        void ReadOutputs(NpgsqlDataReader r, List<OracleParameter> outputs)
        {
            var used = new HashSet<int>();
            for (int i = 0; i < outputs.Count; i++)
            {
                OracleParameter p = outputs[i];
                if (_type == CommandType.Text) { p.Value = Convert(p, r.GetValue(i)); continue; }
                if (p.Direction == ParameterDirection.ReturnValue || (p.TypeSet && p.OracleType == OracleType.Cursor)) continue;
                int col = Column(r, p.BareName);
                if (col < 0) throw new InvalidOperationException("Procedure " + _text + " has no output " + p.BareName + ".");
                used.Add(col);
                p.Value = Convert(p, r.GetValue(col));
            }
            foreach (OracleParameter p in outputs)
            {
                if (p.TypeSet && p.OracleType == OracleType.Cursor) p.Value = DBNull.Value;
                else if (p.Direction == ParameterDirection.ReturnValue)
                {
                    int col = 0;
                    while (col < r.FieldCount - 1 && used.Contains(col)) col++;
                    p.Value = Convert(p, r.GetValue(col));
                }
            }
        }

        static int Column(NpgsqlDataReader r, string name)
        {
            for (int i = 0; i < r.FieldCount; i++)
                if (string.Equals(r.GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        static object Convert(OracleParameter p, object value)
        {
            if (value == null || value is DBNull || !p.TypeSet) return value ?? DBNull.Value;
            switch (p.DbType)
            {
                case DbType.Decimal: case DbType.Currency: case DbType.VarNumeric: return System.Convert.ToDecimal(value);
                case DbType.Int16: return System.Convert.ToInt16(value);
                case DbType.Int32: return System.Convert.ToInt32(value);
                case DbType.Int64: return System.Convert.ToInt64(value);
                case DbType.Double: return System.Convert.ToDouble(value);
                case DbType.Single: return System.Convert.ToSingle(value);
                case DbType.AnsiString: case DbType.String: case DbType.AnsiStringFixedLength: case DbType.StringFixedLength: return System.Convert.ToString(value);
                default: return value;
            }
        }
    }
}
