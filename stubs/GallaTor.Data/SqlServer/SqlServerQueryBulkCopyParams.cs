// Replacement for the maker's data framework, which cannot be had here: what one bulk copy
// from a query on another database needs.

using Microsoft.Data.SqlClient;

namespace GallaTor.Data.SqlServer
{
    /// <summary>
    /// A bulk copy of the rows that a query reads on a source database into a table of the
    /// database being upgraded.
    /// </summary>
    public class SqlServerQueryBulkCopyParams
    {
        #region Properties

        /// <summary>The id of the database that the rows are read from.</summary>
        public string SourceDBId { get; set; }

        /// <summary>The query that counts the rows to copy, on the source database.</summary>
        public string SourceSqlCountCommand { get; set; }

        /// <summary>The query that reads the rows to copy, on the source database.</summary>
        public string SourceSqlReaderCommand { get; set; }

        /// <summary>The table that the rows are written into.</summary>
        public string DestinationTableName { get; set; }

        /// <summary>The number of rows in each batch sent to the server.</summary>
        public int BatchSize { get; set; }

        /// <summary>The number of rows copied between two progress messages.</summary>
        public int NotifyAfter { get; set; }

        /// <summary>The time limit of the copy and of the source queries, in seconds; 0 is none.</summary>
        public int TimeOut { get; set; }

        /// <summary>The options of the <see cref="SqlBulkCopy"/>.</summary>
        public SqlBulkCopyOptions Options { get; set; }

        #endregion
    }
}
