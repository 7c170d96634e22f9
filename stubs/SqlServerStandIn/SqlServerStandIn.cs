// Plain stand-in for SQL Server, which does not run on these machines: keeps each database in
// memory and takes the place of the real worker in the service provider. It is not a database
// engine: it checks each batch's syntax, makes the tables that the batches create, and copies
// rows between tables in bulk copies; every other statement is only recorded.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GallaTor.Data.SqlServer;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServer.StandIn
{
    /// <summary>
    /// A <see cref="SqlServerDapperWorker"/> whose databases are kept in memory, by id.
    /// </summary>
    public class SqlServerStandIn : SqlServerDapperWorker
    {
        #region Fields

        private readonly Dictionary<string, InMemoryDatabase> databases = new Dictionary<string, InMemoryDatabase>();

        #endregion

        #region Constructor

        /// <summary>Creates the stand-in with no database.</summary>
        public SqlServerStandIn()
            : base(null)
        {
        }

        #endregion

        #region Public methods

        /// <summary>The database <paramref name="dbId"/>, empty at version 0 until used.</summary>
        public InMemoryDatabase Database(string dbId)
        {
            if (!this.databases.TryGetValue(dbId, out InMemoryDatabase database))
            {
                database = new InMemoryDatabase();
                this.databases.Add(dbId, database);
            }

            return database;
        }

        /// <inheritdoc/>
        public override int ReadVersion(string dbId)
        {
            return this.Database(dbId).Version;
        }

        /// <inheritdoc/>
        public override void WriteVersion(string dbId, int version)
        {
            this.Database(dbId).Version = version;
        }

        /// <summary>
        /// Refuses a batch with a syntax error, records the others, and makes an empty table for
        /// each CREATE TABLE.
        /// </summary>
        public override void Execute(string dbId, string sql, object parameters, int commandTimeout)
        {
            TableNames names = Parse(sql);
            InMemoryDatabase database = this.Database(dbId);
            database.Batches.Add(new ReceivedBatch(sql, parameters));
            foreach (string table in names.Created)
            {
                database.Tables.TryAdd(table, new List<object[]>());
            }
        }

        /// <summary>
        /// Appends the rows of the table named after FROM in the reader command, in the source
        /// database, to the destination table.
        /// </summary>
        public override void BulkCopy(string dbId, SqlServerQueryBulkCopyParams bulkCopyParams)
        {
            List<object[]> source = Table(this.Database(bulkCopyParams.SourceDBId), Parse(bulkCopyParams.SourceSqlReaderCommand).Read.First());
            List<object[]> destination = Table(this.Database(dbId), bulkCopyParams.DestinationTableName);
            destination.AddRange(source);
        }

        #endregion

        #region Private methods

        private static TableNames Parse(string sql)
        {
            TSqlFragment fragment = new TSql160Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                throw new InvalidOperationException($"Line {errors[0].Line}: {errors[0].Message}");
            }

            TableNames names = new TableNames();
            fragment.Accept(names);
            return names;
        }

        private static List<object[]> Table(InMemoryDatabase database, string name)
        {
            if (!database.Tables.TryGetValue(name, out List<object[]> rows))
            {
                throw new InvalidOperationException($"Invalid object name '{name}'.");
            }

            return rows;
        }

        #endregion

        #region Nested types

        /// <summary>Collects the names of the tables that a batch creates and reads.</summary>
        private sealed class TableNames : TSqlFragmentVisitor
        {
            public List<string> Created { get; } = new List<string>();

            public List<string> Read { get; } = new List<string>();

            public override void Visit(CreateTableStatement node)
            {
                this.Created.Add(Name(node.SchemaObjectName));
            }

            public override void Visit(NamedTableReference node)
            {
                this.Read.Add(Name(node.SchemaObject));
            }

            private static string Name(SchemaObjectName name)
            {
                return string.Join(".", name.Identifiers.Select(identifier => identifier.Value));
            }
        }

        #endregion
    }

    /// <summary>One database of the stand-in.</summary>
    public class InMemoryDatabase
    {
        /// <summary>The version that the database holds.</summary>
        public int Version { get; set; }

        /// <summary>The batches received, in order.</summary>
        public List<ReceivedBatch> Batches { get; } = new List<ReceivedBatch>();

        /// <summary>The tables, by schema-qualified name, each as its rows.</summary>
        public Dictionary<string, List<object[]>> Tables { get; } = new Dictionary<string, List<object[]>>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A batch received by the stand-in, with its parameters.</summary>
    public record ReceivedBatch(string Sql, object Parameters);
}
