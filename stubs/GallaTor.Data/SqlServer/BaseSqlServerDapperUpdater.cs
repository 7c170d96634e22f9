// Replacement for the maker's data framework, which cannot be had here: one upgrade step, the
// statements that it queues and the neighbour versions that it needs.

using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GallaTor.Data.SqlServer
{
    /// <summary>
    /// One upgrade step of a database. <see cref="FillSqlCommands"/> queues the step's commands;
    /// they run in the order queued, against the step's database.
    /// </summary>
    public abstract class BaseSqlServerDapperUpdater
    {
        #region Fields

        private readonly string dbId;

        private readonly ILogger logger;

        private readonly Queue<Action<SqlServerDapperWorker, int>> commands = new Queue<Action<SqlServerDapperWorker, int>>();

        private readonly Dictionary<string, int> neighborDbRequirements = new Dictionary<string, int>();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the step of the database <paramref name="dbId"/>; the <see cref="DBStore"/>
        /// and the logger come from <paramref name="serviceProvider"/>.
        /// </summary>
        protected BaseSqlServerDapperUpdater(string dbId, IServiceProvider serviceProvider)
        {
            this.dbId = dbId;
            this.DBStore = serviceProvider.GetRequiredService<DBStore>();
            this.logger = serviceProvider.GetService<ILoggerFactory>()?.CreateLogger(this.GetType()) ?? NullLogger.Instance;
        }

        #endregion

        #region Properties

        /// <summary>The connection strings of the databases.</summary>
        protected DBStore DBStore { get; }

        /// <summary>The lowest version that each neighbour database must be at for the step to run.</summary>
        internal IReadOnlyDictionary<string, int> NeighborDbRequirements => this.neighborDbRequirements;

        #endregion

        #region Internal methods

        /// <summary>
        /// Queues the step's commands and runs them in order with <paramref name="worker"/>.
        /// </summary>
        internal void Run(SqlServerDapperWorker worker, int commandTimeout)
        {
            this.FillSqlCommands();
            while (this.commands.Count > 0)
            {
                this.commands.Dequeue()(worker, commandTimeout);
            }
        }

        #endregion

        #region Protected methods

        /// <summary>Queues the step's commands.</summary>
        protected abstract void FillSqlCommands();

        /// <summary>
        /// The step may run only while the database <paramref name="dbId"/> is at
        /// <paramref name="version"/> or later.
        /// </summary>
        protected void AddNeighborDbRequirement(string dbId, int version)
        {
            this.neighborDbRequirements[dbId] = version;
        }

        /// <summary>Queues the batch as given.</summary>
        protected void Enqueue(string sql)
        {
            this.Enqueue(sql, null);
        }

        /// <summary>Queues the batch, and logs its first line as it runs.</summary>
        protected void EnqueueWithInfo(string sql)
        {
            this.commands.Enqueue((worker, commandTimeout) => this.logger.LogInformation("{FirstLine}", sql.Split('\n')[0].TrimEnd()));
            this.Enqueue(sql);
        }

        /// <summary>Queues the creation of the schema <paramref name="schema"/>.</summary>
        protected void EnqueueCreateSchema(string schema, string owner)
        {
            this.Enqueue($"CREATE SCHEMA [{schema}] AUTHORIZATION [{owner}]");
        }

        /// <summary>Queues the creation of a nonclustered index on <paramref name="columns"/>.</summary>
        protected void EnqueueCreateIndex(string schema, string table, string index, string columns)
        {
            this.Enqueue($"CREATE NONCLUSTERED INDEX [{index}] ON [{schema}].[{table}] ({columns})");
        }

        /// <summary>Queues the description of a table.</summary>
        protected void EnqueueAddTableDescription(string schema, string table, string description)
        {
            this.EnqueueAddDescription(schema, table, null, description);
        }

        /// <summary>Queues the description of a column.</summary>
        protected void EnqueueAddColumnDescription(string schema, string table, string column, string description)
        {
            this.EnqueueAddDescription(schema, table, column, description);
        }

        /// <summary>
        /// Queues the synonym <c>[schema].[remoteSchema_objectName]</c> of an object of another
        /// database.
        /// </summary>
        protected void EnqueueCreateSynonym(string schema, string database, string remoteSchema, string objectName)
        {
            this.Enqueue($"CREATE SYNONYM [{schema}].[{remoteSchema}_{objectName}] FOR [{database}].[{remoteSchema}].[{objectName}]");
        }

        /// <summary>Queues a bulk copy into the step's database.</summary>
        protected void EnqueueBulkCopy(SqlServerQueryBulkCopyParams bulkCopyParams)
        {
            this.commands.Enqueue((worker, commandTimeout) => worker.BulkCopy(this.dbId, bulkCopyParams));
        }

        #endregion

        #region Private methods

        private void Enqueue(string sql, object parameters)
        {
            this.commands.Enqueue((worker, commandTimeout) => worker.Execute(this.dbId, sql, parameters, commandTimeout));
        }

        private void EnqueueAddDescription(string schema, string table, string column, string description)
        {
            this.Enqueue(
@"EXEC sys.sp_addextendedproperty @name = @Name, @value = @Value,
    @level0type = N'SCHEMA', @level0name = @Schema,
    @level1type = N'TABLE', @level1name = @Table,
    @level2type = @ColumnType, @level2name = @Column;",
                new Dictionary<string, object>
                {
                    ["Name"] = "MS_Description",
                    ["Value"] = description,
                    ["Schema"] = schema,
                    ["Table"] = table,
                    ["ColumnType"] = column == null ? null : "COLUMN",
                    ["Column"] = column,
                });
        }

        #endregion
    }
}
