// The README's start: upgrades an IxteMex database from empty to its newest version, with the
// SQL Server stand-in in place of the real server, and copies EdeOld's rows into it.

using System;
using System.Collections.Generic;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SqlServer.StandIn;

namespace Lordaren.Belterex.Data.Example
{
    /// <summary>
    /// Joins the upgrader as a calling program does, runs it, and prints what it did.
    /// </summary>
    internal static class Program
    {
        #region Constants

        private static readonly string[] SourceTables =
        {
            "ANRG", "ANRG2", "BOCOGE", "BOFIGE", "ECB", "EVTREPRO", "GEN", "FG", "FG_DERNIER_MOIS", "PES", "RFI",
        };

        #endregion

        #region Entry point

        private static int Main()
        {
            // SqlServerStandIn keeps each database in memory; this same instance is registered as
            // the worker below, so the upgrade's bulk copies read the EdeOld tables seeded here.
            SqlServerStandIn server = new SqlServerStandIn();
            InMemoryDatabase edeOld = server.Database(LordarenDatabases.EdeOld);
            foreach (string table in SourceTables)
            {
                // Keys are schema-qualified because SqlServerStandIn looks up source and
                // destination tables by the dotted name it joins from the statement's identifiers.
                // The lookup ignores case.
                edeOld.Tables.Add($"belterex.{table}", new List<object[]>());
            }

            // With these rows, the report is expected to show 2 rows for PES, 1 for ECB and 0 for
            // every other table.
            edeOld.Tables["belterex.PES"].Add(new object[] { "FR", "68001234", "56", "0301", new DateTime(2024, 3, 1) });
            edeOld.Tables["belterex.PES"].Add(new object[] { "FR", "68005678", "34", "0915", new DateTime(2024, 9, 15) });
            edeOld.Tables["belterex.ECB"].Add(new object[] { "FR", "68001234", new DateTime(2023, 1, 1), "56", "A", "C001", "01", null, null });

            Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
            foreach (string dbId in new[] { LordarenDatabases.InfraElevage, LordarenDatabases.Elevage, LordarenDatabases.EdeOld, LordarenDatabases.IxteMex, LordarenDatabases.BelterexIpg })
            {
                // DBStore.ConnectionString throws KeyNotFoundException for any id left out of this
                // list, even though SqlServerStandIn never opens a connection.
                connectionStrings.Add(dbId, $"Data Source=localhost;Initial Catalog={dbId};Integrated Security=True");
            }

            ServiceCollection services = new ServiceCollection();
            services.AddLogging(logging => logging.AddSimpleConsole(options => options.SingleLine = true));
            // Each upgrade step resolves DBStore with GetRequiredService, so without this
            // registration the first step fails.
            services.AddSingleton(new DBStore(connectionStrings));
            // Registering the instance under the base type means
            // ActivatorUtilities.GetServiceOrCreateInstance returns it instead of building a real
            // worker.
            services.AddSingleton<SqlServerDapperWorker>(server);

            // These are the neighbours' versions, which the steps' requirements are checked
            // against. A missing id counts as 0, and Upgrade writes IxteMex's own version into
            // this dictionary.
            VersionDbDictionary dbDic = new VersionDbDictionary
            {
                [LordarenDatabases.InfraElevage] = 1,
                [LordarenDatabases.Elevage] = 11,
            };

            int version;
            using (ServiceProvider serviceProvider = services.BuildServiceProvider())
            {
                version = new IxteMexDataUpgrader(dbDic, serviceProvider).Upgrade();
            }

            InMemoryDatabase ixteMex = server.Database(LordarenDatabases.IxteMex);
            // Batches counts only Execute calls; bulk copies add rows but record no batch.
            Console.WriteLine($"IxteMex is at version {version}, after {ixteMex.Batches.Count} batches.");
            foreach (string table in SourceTables)
            {
                // The indexer throws KeyNotFoundException if no step created that table.
                Console.WriteLine($"belterex.{table}: {ixteMex.Tables[$"belterex.{table}"].Count} rows copied");
            }

            return 0;
        }

        #endregion
    }
}
