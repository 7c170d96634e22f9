/*
 * Drives IxteMexDataUpgrader through a fresh ServiceProvider on each Upgrade call, while the
 * SqlServerStandIn, the connection strings and the version dictionary persist across calls within
 * one test. This lets a test upgrade, change that state and upgrade again. xUnit builds a new
 * instance for every test, so each test starts with empty in-memory databases and the default
 * neighbour versions. Assertions read IxteMex's recorded batches, version and tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Extensions.DependencyInjection;
using SqlServer.StandIn;
using Xunit;

namespace Lordaren.Belterex.Data.Tests
{
    /// <summary>
    /// The upgrade jobs, each run through <see cref="IxteMexDataUpgrader"/> joined as a calling
    /// program joins it, with the SQL Server stand-in as the worker.
    /// </summary>
    public class IxteMexDataUpgraderTests
    {
        #region Fields

        /// <summary>
        /// The constructor creates each of these tables empty in EdeOld, so by default every bulk
        /// copy finds its source.
        /// </summary>
        private static readonly string[] CopiedTables =
        {
            "ANRG", "ANRG2", "BOCOGE", "BOFIGE", "ECB", "EVTREPRO", "GEN", "FG", "FG_DERNIER_MOIS", "PES", "RFI",
        };

        private readonly SqlServerStandIn server = new SqlServerStandIn();

        /// <summary>
        /// DBStore copies this dictionary when it is built, so removing a key affects only the next
        /// Upgrade call.
        /// </summary>
        private readonly Dictionary<string, string> connectionStrings = new Dictionary<string, string>();

        private readonly VersionDbDictionary dbDic = new VersionDbDictionary
        {
            [LordarenDatabases.InfraElevage] = 1,
            [LordarenDatabases.Elevage] = 11,
        };

        #endregion

        #region Constructor

        public IxteMexDataUpgraderTests()
        {
            foreach (string dbId in new[] { LordarenDatabases.InfraElevage, LordarenDatabases.Elevage, LordarenDatabases.EdeOld, LordarenDatabases.IxteMex, LordarenDatabases.BelterexIpg })
            {
                // The _Recette suffix makes the catalog names differ from the ids, which is what
                // the synonym test relies on.
                this.connectionStrings[dbId] = $"Data Source=localhost;Initial Catalog={dbId}_Recette";
            }

            foreach (string table in CopiedTables)
            {
                this.server.Database(LordarenDatabases.EdeOld).Tables[$"belterex.{table}"] = new List<object[]>();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Database creates IxteMex empty at version 0 on first access.
        /// </summary>
        private InMemoryDatabase IxteMex => this.server.Database(LordarenDatabases.IxteMex);

        #endregion

        #region Tests

        [Fact]
        public void Upgrade_EmptyDatabase_RunsTheFiveStepsInOrderToVersion5()
        {
            Assert.Equal(5, this.Upgrade());

            Assert.Equal(5, this.IxteMex.Version);
            Assert.Equal(5, this.dbDic[LordarenDatabases.IxteMex]);
            Assert.Equal("CREATE SCHEMA [belterex] AUTHORIZATION [dbo]", this.IxteMex.Batches[0].Sql);
            // Each entry is the index of the batch that opens one step; -1 means that step's batch
            // was never received.
            int[] firstBatchOfEachStep =
            {
                this.IndexOfBatch("CREATE TABLE belterex.ANRG ("),
                this.IndexOfBatch("CREATE TABLE belterex.FG ("),
                this.IndexOfBatch("CREATE SCHEMA [remote]"),
                this.IndexOfBatch("CREATE ROLE r_ReadData"),
                this.IndexOfBatch("CREATE SYNONYM [remote].[belterex_"),
            };
            Assert.DoesNotContain(-1, firstBatchOfEachStep);
            // The indexes equal their sorted order only if the steps ran in order.
            Assert.Equal(firstBatchOfEachStep.OrderBy(index => index), firstBatchOfEachStep);
        }

        [Fact]
        public void Upgrade_IntermediateOrNewestVersion_RunsOnlyThePendingSteps()
        {
            // Starting at version 3, only the steps from 3 to 4 and from 4 to 5 run, so the first
            // batch is CREATE ROLE.
            this.IxteMex.Version = 3;

            Assert.Equal(5, this.Upgrade());
            Assert.Equal("CREATE ROLE r_ReadData", this.IxteMex.Batches[0].Sql);
            Assert.DoesNotContain(this.IxteMex.Batches, batch => batch.Sql.StartsWith("CREATE SCHEMA"));

            int batchCount = this.IxteMex.Batches.Count;
            // At version 5 there is no Migrate0005To0006, so no batch is added. Upgrade still
            // writes the version it read back into the dictionary.
            this.dbDic.Remove(LordarenDatabases.IxteMex);
            Assert.Equal(5, this.Upgrade());
            Assert.Equal(batchCount, this.IxteMex.Batches.Count);
            Assert.Equal(5, this.dbDic[LordarenDatabases.IxteMex]);
        }

        [Fact]
        public void Upgrade_NeighbourBelowItsRequiredVersion_StopsBeforeThatStep()
        {
            // Lowering Elevage to 10 makes the requirement check fail before the 2-to-3 step runs,
            // so the version stays at 2 and no remote schema appears.
            this.dbDic[LordarenDatabases.Elevage] = 10;

            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => this.Upgrade());

            Assert.Contains("Migrate0002To0003", exception.Message);
            Assert.Contains("Elevage at version 11", exception.Message);
            Assert.Equal(2, this.IxteMex.Version);
            Assert.Equal(2, this.dbDic[LordarenDatabases.IxteMex]);
            Assert.Equal(-1, this.IndexOfBatch("CREATE SCHEMA [remote]"));

            // A neighbour that the dictionary does not hold counts as version 0.
            this.dbDic.Remove(LordarenDatabases.InfraElevage);
            // TryGetValue yields 0 for the removed InfraElevage, so the very first step fails
            // before queuing anything and Batches stays empty.
            this.IxteMex.Version = 0;
            this.IxteMex.Batches.Clear();
            exception = Assert.Throws<InvalidOperationException>(() => this.Upgrade());
            Assert.Contains("InfraElevage at version 1 or later, and it is at version 0", exception.Message);
            Assert.Empty(this.IxteMex.Batches);
        }

        [Fact]
        public void Upgrade_EdeOldRows_LandInTheElevenNewTables()
        {
            foreach (string table in CopiedTables)
            {
                // Each row carries its table's name, so a row copied into the wrong table fails
                // the equality.
                this.server.Database(LordarenDatabases.EdeOld).Tables[$"belterex.{table}"].Add(new object[] { "FR", table });
            }

            this.Upgrade();

            foreach (string table in CopiedTables)
            {
                // Assert.Single also catches a table copied twice.
                object[] row = Assert.Single(this.IxteMex.Tables[$"belterex.{table}"]);
                Assert.Equal(new object[] { "FR", table }, row);
            }
        }

        [Fact]
        public void Upgrade_SourceTableMissing_FailsTheCopyAndLeavesThatStepsVersionUnwritten()
        {
            // SqlServerStandIn.BulkCopy throws "Invalid object name", which escapes Run before
            // version++, so the version written stays at 1.
            this.server.Database(LordarenDatabases.EdeOld).Tables.Remove("belterex.PES");

            InvalidOperationException exception = Assert.Throws<InvalidOperationException>(() => this.Upgrade());

            Assert.Contains("Invalid object name 'belterex.PES'", exception.Message);
            Assert.Equal(1, this.IxteMex.Version);
            Assert.Equal(1, this.dbDic[LordarenDatabases.IxteMex]);
        }

        [Fact]
        public void Upgrade_Synonyms_NameEachEnvironmentsDatabasesUnderTheNamesThatTheCodeCalls()
        {
            this.Upgrade();

            Assert.NotEqual(-1, this.IndexOfBatch("CREATE SYNONYM [remote].[ipg_sp_Reload_TAUREAUX_POTENTIELS] FOR [Elevage_Recette].[ipg].[sp_Reload_TAUREAUX_POTENTIELS]"));
            Assert.NotEqual(-1, this.IndexOfBatch("CREATE SYNONYM [remote].[belterex_sp_SPTBAF_BOV_ANRG] FOR [BelterexIpg_Recette].[belterex].[sp_SPTBAF_BOV_ANRG]"));
            Assert.Contains(this.IxteMex.Batches, batch => batch.Sql.Contains("EXEC remote.ipg_sp_Reload_TAUREAUX_POTENTIELS;"));
        }

        [Fact]
        public void Upgrade_DatabaseUnknownToTheDBStore_FailsNamingIt()
        {
            this.connectionStrings.Remove(LordarenDatabases.BelterexIpg);

            KeyNotFoundException exception = Assert.Throws<KeyNotFoundException>(() => this.Upgrade());

            Assert.Contains("'BelterexIpg'", exception.Message);
            // The missing connection string stops the upgrade at version 4, the last version
            // written before the failing step.
            Assert.Equal(4, this.IxteMex.Version);
        }

        [Fact]
        public void Upgrade_Descriptions_GoAsMSDescriptionPropertiesWithTheirTextAsParameters()
        {
            this.Upgrade();

            // A table description carries null for both ColumnType and Column.
            IDictionary<string, object> table = this.DescriptionParameters("Table des refus de filiation.");
            Assert.Equal("MS_Description", table["Name"]);
            Assert.Equal(new object[] { "belterex", "RFI", null, null }, new[] { table["Schema"], table["Table"], table["ColumnType"], table["Column"] });

            IDictionary<string, object> column = this.DescriptionParameters("Date de l'analyse.");
            Assert.Equal("MS_Description", column["Name"]);
            Assert.Equal(new object[] { "belterex", "ANRG2", "COLUMN", "DatAna" }, new[] { column["Schema"], column["Table"], column["ColumnType"], column["Column"] });
        }

        #endregion

        #region Private methods

        private int Upgrade()
        {
            ServiceCollection services = new ServiceCollection();
            // Nothing registers logging here, so the workers and steps fall back to NullLogger.
            services.AddSingleton(new DBStore(this.connectionStrings));
            services.AddSingleton<SqlServerDapperWorker>(this.server);
            using (ServiceProvider serviceProvider = services.BuildServiceProvider())
            {
                return new IxteMexDataUpgrader(this.dbDic, serviceProvider).Upgrade();
            }
        }

        private int IndexOfBatch(string start)
        {
            // FindIndex returns -1 when no batch starts with that text.
            return this.IxteMex.Batches.FindIndex(batch => batch.Sql.StartsWith(start));
        }

        private IDictionary<string, object> DescriptionParameters(string description)
        {
            // Assert.Single fails whether zero or several batches carry this description as their
            // Value parameter.
            ReceivedBatch batch = Assert.Single(this.IxteMex.Batches, batch => batch.Parameters is IDictionary<string, object> parameters && Equals(parameters["Value"], description));
            Assert.Contains("sys.sp_addextendedproperty", batch.Sql);
            // The text has to travel as a parameter; finding it inlined in the SQL fails the test.
            Assert.DoesNotContain(description, batch.Sql);
            return (IDictionary<string, object>)batch.Parameters;
        }

        #endregion
    }
}
