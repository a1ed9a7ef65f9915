// Stand-in for System.Data.OracleClient.OracleConnection over Npgsql: written from the callers in BeltaTia.
using System.Data.Common;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : DbConnection
    {
        readonly NpgsqlConnection _inner;
        readonly bool _owns;

        public OracleConnection() : this(string.Empty) { }
        // connectionString is an Npgsql connection string.
        public OracleConnection(string connectionString) { _inner = new NpgsqlConnection(connectionString); _owns = true; }
        // Wraps a connection that stays its owner's: Close and Dispose leave it open.
        public OracleConnection(NpgsqlConnection connection) { _inner = connection ?? throw new ArgumentNullException(nameof(connection)); }

        public NpgsqlConnection NpgsqlConnection => _inner;

        public override string ConnectionString
        {
            get => _inner.ConnectionString;
            // A borrowed connection refuses every ConnectionString change, whether open or closed;
            // the real OracleConnection only refuses it while the connection is open.
            set { if (!_owns) throw new InvalidOperationException("The connection belongs to its session."); _inner.ConnectionString = value; }
        }
        public override string Database => _inner.Database;
        public override string DataSource => _inner.DataSource;
        public override string ServerVersion => _inner.ServerVersion;
        public override ConnectionState State => _inner.State;

        /// <summary>
        /// For a borrowed connection that is already open, Open does nothing here, where the real
        /// OracleConnection throws InvalidOperationException on a second Open.
        /// </summary>
        public override void Open() { if (_owns || _inner.State != ConnectionState.Open) _inner.Open(); }
        public override void Close() { if (_owns) _inner.Close(); }
        public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);

        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.Unspecified);
        public new OracleTransaction BeginTransaction(IsolationLevel level) => (OracleTransaction)BeginDbTransaction(level);
        protected override DbTransaction BeginDbTransaction(IsolationLevel level) =>
            new OracleTransaction(this, _inner.BeginTransaction(level), true);

        public new OracleCommand CreateCommand() => new OracleCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing && _owns) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        readonly OracleConnection _connection;
        readonly bool _owns;

        // Wraps a transaction that stays its owner's: Dispose leaves it alone.
        public OracleTransaction(OracleConnection connection, NpgsqlTransaction transaction) : this(connection, transaction, false) { }
        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction transaction, bool owns)
        {
            _connection = connection;
            NpgsqlTransaction = transaction ?? throw new ArgumentNullException(nameof(transaction));
            _owns = owns;
        }

        public NpgsqlTransaction NpgsqlTransaction { get; }
        public new OracleConnection Connection => _connection;
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => NpgsqlTransaction.IsolationLevel;
        public override void Commit() => NpgsqlTransaction.Commit();
        public override void Rollback() => NpgsqlTransaction.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing && _owns) NpgsqlTransaction.Dispose();
            base.Dispose(disposing);
        }
    }
}
