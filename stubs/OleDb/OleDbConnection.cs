// Sostituto (stub) del motore di database di Access (provider OLE DB Microsoft.ACE.OLEDB.12.0),
// che esiste solo su Windows e che System.Data.OleDb di Mono non implementa: la connessione passa
// a SQLite tramite Mono.Data.Sqlite e il "Data Source" della stringa OLE DB è il file SQLite.
// Compilato in Dati solo fuori da Windows.
using Mono.Data.Sqlite;
using System.Data.Common;

namespace System.Data.OleDb
{
    /// <summary>
    /// Connessione OLE DB che passa comandi e parametri a una connessione SQLite
    /// </summary>
    public class OleDbConnection : DbConnection
    {
        private readonly SqliteConnection sqlite;

        /// <summary>
        /// Apre il file indicato dal "Data Source" della stringa di connessione OLE DB
        /// </summary>
        public OleDbConnection(string connectionString)
        {
            var parti = new DbConnectionStringBuilder { ConnectionString = connectionString };
            sqlite = new SqliteConnection("Data Source=" + parti["Data Source"]);
        }

        public override string ConnectionString { get => sqlite.ConnectionString; set => sqlite.ConnectionString = value; }
        public override string Database => sqlite.Database;
        public override string DataSource => sqlite.DataSource;
        public override string ServerVersion => sqlite.ServerVersion;
        public override ConnectionState State => sqlite.State;
        public override void ChangeDatabase(string databaseName) => sqlite.ChangeDatabase(databaseName);
        public override void Open() => sqlite.Open();
        public override void Close() => sqlite.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => sqlite.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => sqlite.CreateCommand();
        protected override void Dispose(bool disposing)
        {
            if (disposing) sqlite.Dispose();
            base.Dispose(disposing);
        }
    }
}
