// The maker's UniLIMS provider (Oracle commands on an XPO session's connection), written from its callers in BeltaTia.
using System;
using System.Data.Common;
using System.Data.OracleClient;
using DevExpress.Xpo;
using Npgsql;

namespace BeltaTia.Module
{
    public static class UniLIMSXPOOracleProvider
    {
        /// <summary>
        /// A new command on the session's own connection, inside the session's current transaction.
        /// Disposing it leaves the connection open.
        /// </summary>
        public static DbCommand ObterComandoDaSessao(Session session)
        {
            SimpleDataLayer layer = Layer(session);
            var connection = new OracleConnection((NpgsqlConnection)layer.Connection);
            var transaction = layer.Transaction as NpgsqlTransaction;
            return new OracleCommand
            {
                Connection = connection,
                Transaction = transaction == null ? null : new OracleTransaction(connection, transaction)
            };
        }

        /// <summary>The session's own connection, wrapped; closing or disposing it leaves it open.</summary>
        public static DbConnection ObterConexãoDaSessao(Session session)
        {
            return new OracleConnection((NpgsqlConnection)Layer(session).Connection);
        }

        static SimpleDataLayer Layer(Session session)
        {
            if (session == null) throw new ArgumentNullException(nameof(session));
            var layer = session.DataLayer as SimpleDataLayer;
            if (layer == null || !(layer.Connection is NpgsqlConnection))
                throw new InvalidOperationException("A sessão não está ligada a um banco de dados.");
            return layer;
        }
    }
}
