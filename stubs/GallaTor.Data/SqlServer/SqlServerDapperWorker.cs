// Replacement for the maker's data framework, which cannot be had here: the one class that talks
// to SQL Server, handing on to Microsoft.Data.SqlClient and Dapper.

using System.Data;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GallaTor.Data.SqlServer
{
    /// <summary>
    /// Runs the upgrade's statements on the SQL Server databases of a <see cref="DBStore"/>, and
    /// keeps each database's version as its database-level extended property <c>DbVersion</c>.
    /// </summary>
    public class SqlServerDapperWorker
    {
        #region Constants

        private const string VersionPropertyName = "DbVersion";

        #endregion

        #region Fields

        private readonly DBStore dbStore;

        private readonly ILogger logger;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the worker on the databases of <paramref name="dbStore"/>; with no
        /// <paramref name="loggerFactory"/>, nothing is logged.
        /// </summary>
        public SqlServerDapperWorker(DBStore dbStore, ILoggerFactory loggerFactory = null)
        {
            this.dbStore = dbStore;
            this.logger = loggerFactory?.CreateLogger(this.GetType()) ?? NullLogger.Instance;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The version that the database <paramref name="dbId"/> holds; 0 where it has none.
        /// </summary>
        public virtual int ReadVersion(string dbId)
        {
            using (SqlConnection connection = new SqlConnection(this.dbStore.ConnectionString(dbId)))
            {
                return connection.ExecuteScalar<int?>(
                    "SELECT CAST(value AS int) FROM sys.extended_properties WHERE class = 0 AND name = @Name;",
                    new { Name = VersionPropertyName }) ?? 0;
            }
        }

        /// <summary>
        /// Adds or updates the version that the database <paramref name="dbId"/> holds.
        /// </summary>
        public virtual void WriteVersion(string dbId, int version)
        {
            using (SqlConnection connection = new SqlConnection(this.dbStore.ConnectionString(dbId)))
            {
                connection.Execute(
@"IF EXISTS (SELECT 1 FROM sys.extended_properties WHERE class = 0 AND name = @Name)
    EXEC sys.sp_updateextendedproperty @name = @Name, @value = @Version;
ELSE
    EXEC sys.sp_addextendedproperty @name = @Name, @value = @Version;",
                    new { Name = VersionPropertyName, Version = version });
            }
        }

        /// <summary>
        /// Runs one batch, with its parameters, on the database <paramref name="dbId"/>.
        /// </summary>
        public virtual void Execute(string dbId, string sql, object parameters, int commandTimeout)
        {
            using (SqlConnection connection = new SqlConnection(this.dbStore.ConnectionString(dbId)))
            {
                connection.Execute(sql, parameters, commandTimeout: commandTimeout);
            }
        }

        /// <summary>
        /// Copies the rows that <see cref="SqlServerQueryBulkCopyParams.SourceSqlReaderCommand"/>
        /// reads on the source database into the destination table of the database
        /// <paramref name="dbId"/>, and logs the progress.
        /// </summary>
        public virtual void BulkCopy(string dbId, SqlServerQueryBulkCopyParams bulkCopyParams)
        {
            using (SqlConnection source = new SqlConnection(this.dbStore.ConnectionString(bulkCopyParams.SourceDBId)))
            {
                source.Open();
                int count = source.ExecuteScalar<int>(bulkCopyParams.SourceSqlCountCommand, commandTimeout: bulkCopyParams.TimeOut);

                using (SqlBulkCopy bulkCopy = new SqlBulkCopy(this.dbStore.ConnectionString(dbId), bulkCopyParams.Options))
                using (IDataReader reader = source.ExecuteReader(bulkCopyParams.SourceSqlReaderCommand, commandTimeout: bulkCopyParams.TimeOut))
                {
                    bulkCopy.DestinationTableName = bulkCopyParams.DestinationTableName;
                    bulkCopy.BatchSize = bulkCopyParams.BatchSize;
                    bulkCopy.NotifyAfter = bulkCopyParams.NotifyAfter;
                    bulkCopy.BulkCopyTimeout = bulkCopyParams.TimeOut;
                    bulkCopy.SqlRowsCopied += (sender, e) => this.logger.LogInformation("{Copied} / {Count} rows", e.RowsCopied, count);
                    bulkCopy.WriteToServer(reader);
                }
            }
        }

        #endregion
    }
}
