using System;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data.Migrations
{
    /// <summary>
    /// Upgrades IxteMex from version 4 to 5. It adds a synonym to a procedure in the BelterexIpg
    /// database.
    /// </summary>
    internal class Migrate0004To0005 : BaseSqlServerDapperUpdater
    {
        #region Constructor

        public Migrate0004To0005(IServiceProvider serviceProvider)
            : base(LordarenDatabases.IxteMex, serviceProvider)
        {

        }

        #endregion

        #region Protected methods

        protected override void FillSqlCommands()
        {
            // The synonym goes into the remote schema created in version 3, and the target
            // database name is resolved per environment.
            string dbBelterexIpg = this.DBStore.DatabaseName(LordarenDatabases.BelterexIpg);
            
            // REMOTE
            this.EnqueueCreateSynonym("remote", dbBelterexIpg, "belterex", "sp_SPTBAF_BOV_ANRG");
        }


        #endregion
    }
}
