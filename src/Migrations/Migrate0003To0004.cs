using System;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data.Migrations
{
    /// <summary>
    /// Upgrades IxteMex from version 3 to 4. It adds a read role and a manage role and attaches
    /// database users to them.
    /// </summary>
    internal class Migrate0003To0004 : BaseSqlServerDapperUpdater
    {
        #region Constructor

        public Migrate0003To0004(IServiceProvider serviceProvider)
            : base(LordarenDatabases.IxteMex, serviceProvider)
        {
        }

        #endregion

        #region Protected methods

        protected override void FillSqlCommands()
        {
            // Créer les rôles r_ReadData et r_ManageData
            this.Enqueue(@"CREATE ROLE r_ReadData");
            // Both roles must exist before the grants and memberships below refer to them.
            this.Enqueue(@"CREATE ROLE r_ManageData");

            // Attribuer des droits d'accès à ces rôles (par schémas)
            this.Enqueue(@"GRANT SELECT ON SCHEMA::[dbo] TO r_ReadData");
            // The grants are made on whole schemas, so tables and procedures added to these
            // schemas later are covered without new grants.
            this.Enqueue(@"GRANT SELECT ON SCHEMA::[belterex] TO r_ReadData");
            // Granting on the remote schema requires the schema to exist, which version 3
            // provides.
            this.Enqueue(@"GRANT SELECT ON SCHEMA::[remote] TO r_ReadData");

            this.Enqueue(@"GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[dbo] TO r_ManageData");
            this.Enqueue(@"GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[belterex] TO r_ManageData");
            this.Enqueue(@"GRANT SELECT, INSERT, UPDATE, DELETE, EXECUTE ON SCHEMA::[remote] TO r_ManageData");

            // Créer les utilisateurs et les affecter aux rôles
            this.Enqueue(@"CREATE USER gestipg_v5 FOR LOGIN [gestipg_v5] WITH DEFAULT_SCHEMA = dbo;");
            // CREATE USER ... FOR LOGIN fails unless the server login with that name already
            // exists.
            this.Enqueue(@"ALTER ROLE r_ManageData ADD MEMBER gestipg_v5;");

            this.Enqueue(@"CREATE USER elevageAlsace FOR LOGIN [elevageAlsace] WITH DEFAULT_SCHEMA = dbo;");
            this.Enqueue(@"ALTER ROLE r_ReadData ADD MEMBER elevageAlsace;");

            this.Enqueue(@"CREATE USER gdsAlsace FOR LOGIN [gdsAlsace] WITH DEFAULT_SCHEMA = dbo;");
            this.Enqueue(@"ALTER ROLE r_ReadData ADD MEMBER gdsAlsace;");
        }

        #endregion
    }
}
