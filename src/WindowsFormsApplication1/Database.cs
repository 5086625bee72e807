/*
 * Wraps ADO.NET in small classes. DBManager keeps the dialect, provider name and connection string
 * and returns a new DB per call. A DB needs Init before Connect or CreateCommand, because its
 * connection is created only there. DBCommand runs a query, and DBReader reads values with loose
 * conversions.
 */
using System;
using System.Data.Common;
using log4net;

namespace Database
{
    /// <summary>
    /// The SQL dialect LogicalGrid writes its queries for.
    /// </summary>
    public enum DatabaseType { SQLServer, Access }

    /// <summary>
    /// Hands out connections to the configured database through its ADO.NET provider.
    /// </summary>
    public class DBManager
    {
        public DatabaseType databaseType;
        private string providerName;
        private string connectionString;

        public DBManager(DatabaseType type, string provider, string connection)
        {
            databaseType = type;
            providerName = provider;
            connectionString = connection;
        }

        public DB DBGetNewConnection()
        {
            // Resolves the provider factory by invariant name on every call; an unregistered name
            // makes GetFactory throw.
            return new DB(DbProviderFactories.GetFactory(providerName), connectionString);
        }
    }

    public class DB : IDisposable
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(DB));
        private DbProviderFactory factory;
        private string connectionString;
        private DbConnection connection;
        private string name;

        public DB(DbProviderFactory providerFactory, string connection)
        {
            factory = providerFactory;
            connectionString = connection;
        }

        /// <summary>
        /// Until Init runs, connection is null, so Connect, Close, Dispose and CreateCommand throw
        /// NullReferenceException.
        /// </summary>
        public void Init(string ownerName)
        {
            // This name labels the connection in log lines and in command errors.
            name = ownerName;
            connection = factory.CreateConnection();
            connection.ConnectionString = connectionString;
        }

        public void Connect()
        {
            connection.Open();
            log.Debug("DB::Connect " + name);
        }

        public void Close()
        {
            connection.Close();
        }

        public void Dispose()
        {
            connection.Dispose();
        }

        public DBCommand CreateCommand(string sql)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            // The owner name travels with the command so that a failed query can say who sent it.
            return new DBCommand(command, name);
        }
    }

    public class DBCommand
    {
        private DbCommand command;
        private string owner;

        public DBCommand(DbCommand dbCommand, string ownerName)
        {
            command = dbCommand;
            owner = ownerName;
        }

        /// <summary>
        /// A query that fails is logged and gives null.
        /// </summary>
        public DBReader ExecuteReader()
        {
            try
            {
                return new DBReader(command.ExecuteReader());
            }
            catch (Exception ex)
            {
                // The message and the SQL text go to the shared DB log.
                DB.log.Error(owner + "::ExecuteReader:: " + ex.Message + " SQL: " + command.CommandText);
                return null;
            }
        }
    }

    public class DBReader
    {
        private DbDataReader reader;

        public DBReader(DbDataReader dataReader)
        {
            reader = dataReader;
        }

        public bool Read() { return reader.Read(); }
        public bool HasRows() { return reader.HasRows; }
        /// <summary>
        /// NULL reads as ""; other values go through Convert.ToString, so numbers and dates become
        /// text.
        /// </summary>
        public string GetString(int i) { return reader.IsDBNull(i) ? "" : Convert.ToString(reader.GetValue(i)); }
        /// <summary>
        /// Convert accepts numeric columns and numeric strings. A value outside 0 to 255 throws
        /// OverflowException, and DBNull throws InvalidCastException.
        /// </summary>
        public byte GetByte(int i) { return Convert.ToByte(reader.GetValue(i)); }
        public int GetInt32(int i) { return Convert.ToInt32(reader.GetValue(i)); }
        /// <summary>
        /// No conversion is done here, so the column must already hold a date.
        /// </summary>
        public DateTime GetDateTime(int i) { return reader.GetDateTime(i); }
        public void Close() { reader.Close(); }
    }
}
