/*
 * Configures the generic SQL Server Dapper upgrader for the IxteMex database, passing the database
 * key, services and version dictionary to the base and reporting this assembly as the running one.
 */
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using System.Reflection;
using System;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data
{
    public class IxteMexDataUpgrader : BaseSqlServerDapperUpgrader<SqlServerDapperWorker, BaseSqlServerDapperUpdater>
    {
        public IxteMexDataUpgrader(VersionDbDictionary dbDic, IServiceProvider serviceProvider)
            : base(LordarenDatabases.IxteMex, serviceProvider, 300, dbDic)
        {
        }

        public override Assembly DefineRunningAssembly()
        {
            // Always this class's assembly, whichever assembly calls the override.
            return typeof(IxteMexDataUpgrader).Assembly;
        }
    }
}
