// Replacement for the maker's data framework, which cannot be had here: the connection strings
// of the databases, given by the calling program.

using System;
using System.Collections.Generic;
using Microsoft.Data.SqlClient;

namespace GallaTor.Data
{
    /// <summary>
    /// The connection strings of the databases, by database id.
    /// </summary>
    public class DBStore
    {
        #region Fields

        private readonly Dictionary<string, string> connectionStrings;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the store from the connection strings of the databases, by database id.
        /// </summary>
        public DBStore(IDictionary<string, string> connectionStrings)
        {
            this.connectionStrings = new Dictionary<string, string>(connectionStrings);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The connection string of the database <paramref name="dbId"/>.
        /// </summary>
        /// <exception cref="KeyNotFoundException">No connection string is known for that id.</exception>
        public string ConnectionString(string dbId)
        {
            if (!this.connectionStrings.TryGetValue(dbId, out string connectionString))
            {
                throw new KeyNotFoundException($"No connection string is known for the database '{dbId}'.");
            }

            return connectionString;
        }

        /// <summary>
        /// The name of the database <paramref name="dbId"/>: the Initial Catalog of its
        /// connection string.
        /// </summary>
        public string DatabaseName(string dbId)
        {
            return new SqlConnectionStringBuilder(this.ConnectionString(dbId)).InitialCatalog;
        }

        #endregion
    }
}
