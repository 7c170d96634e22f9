/*
 * Sets up cross-database access before using it: the schema is queued first, then the synonym
 * inside it, then the procedure that calls through the synonym.
 */
using System;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;

namespace Lordaren.Belterex.Data.Migrations
{
    /// <summary>
    /// Upgrades IxteMex from version 2 to 3. It adds the remote schema, a synonym into the Elevage
    /// database, and the GEN post-processing procedure.
    /// </summary>
    internal class Migrate0002To0003 : BaseSqlServerDapperUpdater
    {
        #region Constructor

        public Migrate0002To0003(IServiceProvider serviceProvider)
            : base(LordarenDatabases.IxteMex, serviceProvider)
        {
            // Registers Elevage as a neighbour database this migration needs, because the synonym
            // below points into it.
            this.AddNeighborDbRequirement(LordarenDatabases.Elevage, 11);
        }

        #endregion

        #region Protected methods

        protected override void FillSqlCommands()
        {
            this.EnqueueCreateSchema("remote", "dbo");

            Create_Remotes();
            Create_Procedures();
        }

        #endregion

        #region Private methods

        private void Create_Remotes()
        {
            // The Elevage name is resolved when the migration runs, so the synonym targets
            // whatever name that database has in this environment.
            string dbElevage = this.DBStore.DatabaseName(LordarenDatabases.Elevage);
            
            // REMOTE
            this.EnqueueCreateSynonym("remote", dbElevage, "ipg", "sp_Reload_TAUREAUX_POTENTIELS");
        }


        private void Create_Procedures()
        {
            // Rows with a NULL CTranspl keep it, because both <> tests are unknown for NULL; any
            // other value except 'O' or 'I' becomes 'N'. The filiation type is set to 'C' for both
            // parents, 'M' for mother only and 'R' for neither; a father without a mother is left
            // unchanged.
            this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBAF_VS_GEN
AS
BEGIN

  UPDATE belterex.GEN SET CTranspl='N'
  WHERE ((CTranspl<>'O') AND (CTranspl<>'I'));

  UPDATE belterex.GEN SET IndicateurTypeFiliation='C'
  WHERE ((NumMere IS NOT NULL) AND (NumPere IS NOT NULL));

  UPDATE belterex.GEN SET IndicateurTypeFiliation='M'
  WHERE ((NumMere IS NOT NULL) AND (NumPere IS NULL));

  UPDATE belterex.GEN SET IndicateurTypeFiliation='R'
  WHERE ((NumMere IS NULL) AND (NumPere IS NULL));

  /* Rechargement de TAUREAUX_POTENTIELS */
  EXEC remote.ipg_sp_Reload_TAUREAUX_POTENTIELS;

END");
        }

        #endregion
    }
}
