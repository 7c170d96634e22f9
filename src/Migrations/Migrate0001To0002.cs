/*
 * Builds the version 2 schema by queuing SQL work through the base updater. For each of four
 * tables, one private builder queues a CREATE TABLE, its secondary indexes, the table and column
 * descriptions, an insert procedure, and finally a bulk copy that reads the same-named table out
 * of EdeOld. FillSqlCommands calls the four builders one after another, so the whole migration is
 * a single ordered list of commands. Within each builder the table is queued first because every
 * later command, the copy included, needs it to exist. The builders share nothing beyond the
 * commands they queue.
 */
using System;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.SqlClient;

namespace Lordaren.Belterex.Data.Migrations
{
    /// <summary>
    /// Upgrades the IxteMex database from version 1 to 2. It creates the FG, FG_DERNIER_MOIS, PES
    /// and RFI tables with their indexes, descriptions and insert procedures, then fills each table
    /// from EdeOld.
    /// </summary>
    internal class Migrate0001To0002 : BaseSqlServerDapperUpdater
    {
        #region Constructor

        /// <summary>
        /// IxteMex is the database this updater targets; EdeOld appears only as the SourceDBId of
        /// each bulk copy.
        /// </summary>
        public Migrate0001To0002(IServiceProvider serviceProvider)
            : base(LordarenDatabases.IxteMex, serviceProvider)
        {
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// No builder depends on another, since each procedure and copy touches only its own table.
        /// The steps inside one builder must still keep their order.
        /// </summary>
        protected override void FillSqlCommands()
        {
            this.Create_FG();
            this.Create_FG_DERNIER_MOIS();
            this.Create_PES();
            this.Create_RFI();
        }

        #endregion

        #region Private Methods

        private void Create_FG()
        {
            // The clustered key on mother country, mother number and end-of-gestation date allows
            // several gestation ends per mother, one per date. Rows are physically ordered by that
            // key.
            this.EnqueueWithInfo(@"CREATE TABLE belterex.FG (
  CpMere char(2) COLLATE French_CI_AS NOT NULL,
  NumMere varchar(12) COLLATE French_CI_AS NOT NULL,
  DtFinGestation date NOT NULL,
  ConditionsFinGestation char(1) COLLATE French_CI_AS NOT NULL,
  CpCheptel char(2) COLLATE French_CI_AS NOT NULL,
  NumCheptel varchar(12) COLLATE French_CI_AS NOT NULL,
  CodeMultiple char(1) COLLATE French_CI_AS NULL,
  CodeFinGestation char(1) COLLATE French_CI_AS NOT NULL,
  RangVelage tinyint NULL,
  CONSTRAINT FG_pk PRIMARY KEY CLUSTERED (CpMere, NumMere, DtFinGestation)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]");
            // Herd lookups need their own index because CpCheptel and NumCheptel are outside the
            // primary key. It is queued after CREATE TABLE because SQL Server rejects an index on
            // a table that does not yet exist.
            this.EnqueueCreateIndex("belterex", "FG", "FG_idx", "CpCheptel, NumCheptel");
            this.EnqueueCreateIndex("belterex", "FG", "FG_idx2", "CodeFinGestation");
            
            // Column descriptions must use the exact column names from the CREATE TABLE above. A
            // name that is not there has no column to attach to.
            this.EnqueueAddTableDescription("belterex", "FG", "Table des fins de gestation des bovins.");
            this.EnqueueAddColumnDescription("belterex", "FG", "CpMere", "Code pays de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG", "NumMere", "Numéro national de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG", "DtFinGestation", "Date de fin de gestation de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG", "ConditionsFinGestation", "Condition de fin de gestation.");
            this.EnqueueAddColumnDescription("belterex", "FG", "CpCheptel", "Code pays du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "FG", "NumCheptel", "Numéro du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "FG", "CodeMultiple", "Code gestation multiple.");
            this.EnqueueAddColumnDescription("belterex", "FG", "CodeFinGestation", "Code de fin de gestation.");
            this.EnqueueAddColumnDescription("belterex", "FG", "RangVelage", "Rang de vêlage.");

            // @TDafige arrives as text and is converted with style 102, which reads yyyy.mm.dd, so
            // a 10-character value fits the varchar(10) exactly. Text in another shape makes
            // CONVERT raise an error, and nothing is inserted. The existence test covers all three
            // key columns, so repeating a call with the same mother and date does nothing instead
            // of causing a key violation. @RangVel is int but the column is tinyint, so values
            // outside 0 to 255 fail with an overflow.
            this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_FG
     @PaysMer char(2),
     @NumMer varchar(12),
     @TDafige varchar(10),
     @CondFg char(1),
     @PaysCheptel char(2),
     @Cheptel varchar(12),
     @MultFg char(1),
     @CodeFg char(1),
     @RangVel int
AS
BEGIN

     DECLARE @DtFinGestation AS datetime;

     SET @DtFinGestation = CONVERT(date, @TDafige, 102);

     IF NOT EXISTS(SELECT * FROM belterex.FG
                   WHERE NumMere=@NumMer
                     AND CpMere=@PaysMer
                     AND DtFinGestation=@DtFinGestation)
     BEGIN

       INSERT INTO belterex.FG
         (CpMere,
          NumMere,
          DtFinGestation,
          ConditionsFinGestation,
          CpCheptel,
          NumCheptel,
          CodeMultiple,
          CodeFinGestation,
          RangVelage
         )
       VALUES
         (@PaysMer,
          @NumMer,
          @DtFinGestation,
          @CondFg,
          @PaysCheptel,
          @Cheptel,
          @MultFg,
          @CodeFg,
          @RangVel);

     END

END");

            // The copy runs after the procedure is created but does not go through it; rows go
            // straight into the table. SELECT * returns source columns in their stored order.
            // SqlBulkCopy without explicit mappings pairs columns by position, so if the wrapper
            // keeps that default, the EdeOld table must list its columns in the order of the
            // CREATE TABLE above.
            SqlServerQueryBulkCopyParams bulkCopyParams = new SqlServerQueryBulkCopyParams();
            bulkCopyParams.SourceDBId = LordarenDatabases.EdeOld;
            bulkCopyParams.SourceSqlCountCommand = @"SELECT COUNT(*) FROM belterex.FG;";
            bulkCopyParams.SourceSqlReaderCommand = @"SELECT * FROM belterex.FG;";
            bulkCopyParams.DestinationTableName = @"belterex.FG";
            // FG uses the largest batches of the four copies: 5000 rows, with NotifyAfter at
            // 10000, twice the batch size. The other tables use 500/1000 or 1000/5000.
            bulkCopyParams.BatchSize = 5000;
            bulkCopyParams.NotifyAfter = 10000;
            bulkCopyParams.TimeOut = 0;
            // SqlBulkCopyOptions.Default fires no triggers and skips CHECK constraints, but the
            // primary key is still enforced. A source holding two rows with the same mother and
            // date therefore makes the copy fail.
            bulkCopyParams.Options = SqlBulkCopyOptions.Default;
            this.EnqueueBulkCopy(bulkCopyParams);
        }

        private void Create_FG_DERNIER_MOIS()
        {
            // The key is only mother country and number, so this table holds at most one row per
            // mother. FG, by contrast, also keys on the date.
            this.EnqueueWithInfo(@"CREATE TABLE belterex.FG_DERNIER_MOIS (
  CpMere char(2) COLLATE French_CI_AS NOT NULL,
  NumMere varchar(12) COLLATE French_CI_AS NOT NULL,
  DtFinGestation date NOT NULL,
  ConditionsFinGestation char(1) COLLATE French_CI_AS NOT NULL,
  CpCheptel char(2) COLLATE French_CI_AS NOT NULL,
  NumCheptel varchar(12) COLLATE French_CI_AS NOT NULL,
  CodeMultiple char(1) COLLATE French_CI_AS NULL,
  CodeFinGestation char(1) COLLATE French_CI_AS NOT NULL,
  RangVelage tinyint NULL,
  CONSTRAINT FG_DERNIER_MOIS_pk PRIMARY KEY CLUSTERED (CpMere, NumMere)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]");
            this.EnqueueCreateIndex("belterex", "FG_DERNIER_MOIS", "FG_DERNIER_MOIS_idx", "CpCheptel, NumCheptel");
            this.EnqueueCreateIndex("belterex", "FG_DERNIER_MOIS", "FG_DERNIER_MOIS_idx2", "CodeFinGestation");
            
            this.EnqueueAddTableDescription("belterex", "FG_DERNIER_MOIS", "Table des fins de gestation des bovins (uniquement dernier mois).");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "CpMere", "Code pays de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "NumMere", "Numéro national de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "DtFinGestation", "Date de fin de gestation de la mère.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "ConditionsFinGestation", "Condition de fin de gestation.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "CpCheptel", "Code pays du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "NumCheptel", "Numéro du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "CodeMultiple", "Code gestation multiple.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "CodeFinGestation", "Code de fin de gestation.");
            this.EnqueueAddColumnDescription("belterex", "FG_DERNIER_MOIS", "RangVelage", "Rang de vêlage.");

            // The existence check covers exactly the key, so a second date for a mother already
            // present is skipped instead of being refused by the primary key.
            this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_FG_DERNIER_MOIS
     @PaysMer char(2),
     @NumMer varchar(12),
     @TDafige varchar(10),
     @CondFg char(1),
     @PaysCheptel char(2),
     @Cheptel varchar(12),
     @MultFg char(1),
     @CodeFg char(1),
     @RangVel int
AS
BEGIN

     DECLARE @DtFinGestation AS datetime;

     SET @DtFinGestation = CONVERT(date, @TDafige, 102);

     IF NOT EXISTS(SELECT * FROM belterex.FG_DERNIER_MOIS
                   WHERE NumMere=@NumMer
                     AND CpMere=@PaysMer)
     BEGIN

       INSERT INTO belterex.FG_DERNIER_MOIS
         (CpMere,
          NumMere,
          DtFinGestation,
          ConditionsFinGestation,
          CpCheptel,
          NumCheptel,
          CodeMultiple,
          CodeFinGestation,
          RangVelage
         )
       VALUES
         (@PaysMer,
          @NumMer,
          @DtFinGestation,
          @CondFg,
          @PaysCheptel,
          @Cheptel,
          @MultFg,
          @CodeFg,
          @RangVel);

     END

END");

            // The skip logic of the insert procedure does not apply here. A source row that
            // repeats a mother already copied fails under the primary key instead of being
            // skipped.
            SqlServerQueryBulkCopyParams bulkCopyParams = new SqlServerQueryBulkCopyParams();
            bulkCopyParams.SourceDBId = LordarenDatabases.EdeOld;
            bulkCopyParams.SourceSqlCountCommand = @"SELECT COUNT(*) FROM belterex.FG_DERNIER_MOIS;";
            bulkCopyParams.SourceSqlReaderCommand = @"SELECT * FROM belterex.FG_DERNIER_MOIS;";
            bulkCopyParams.DestinationTableName = @"belterex.FG_DERNIER_MOIS";
            bulkCopyParams.BatchSize = 500;
            bulkCopyParams.NotifyAfter = 1000;
            bulkCopyParams.TimeOut = 0;
            bulkCopyParams.Options = SqlBulkCopyOptions.Default;
            this.EnqueueBulkCopy(bulkCopyParams);
        }

        private void Create_PES()
        {
            // PES has no primary key, so identical rows can coexist. Its herd number is fixed
            // char(8), while FG's is varchar(12).
            this.EnqueueWithInfo(@"CREATE TABLE belterex.PES (
  CpCheptel char(2) COLLATE French_CI_AS NOT NULL,
  Cheptel char(8) COLLATE French_CI_AS NOT NULL,
  CodeRace char(2) COLLATE French_CI_AS NOT NULL,
  TDAnniv char(4) COLLATE French_CI_AS NOT NULL,
  TDCloture date NOT NULL
)
ON [PRIMARY]");
            this.EnqueueCreateIndex("belterex", "PES", "PES_idx", "CpCheptel, Cheptel");
            
            this.EnqueueAddTableDescription("belterex", "PES", "Table des paramétrages des éditions de masse des bordereaux de saillies naturelles.");
            this.EnqueueAddColumnDescription("belterex", "PES", "CpCheptel", "Code pays du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "PES", "Cheptel", "Numéro du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "PES", "CodeRace", "Code race concernée par l'édition ou mention 'TR'.");
            this.EnqueueAddColumnDescription("belterex", "PES", "TDAnniv", "Date anniversaire au format MMJJ.");
            this.EnqueueAddColumnDescription("belterex", "PES", "TDCloture", "Date de dernier traitement de l’édition de masse.");

            // The procedure inserts unconditionally: with no key and no existence test, calling it
            // twice with the same values stores two rows. @TDCloture is DateTime but the column is
            // date, so any time of day is dropped on insert.
            this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBCH_V_PES
       @CpCheptel char(2),
       @Cheptel char(8),
       @CodeRace char(2),
       @TDAnniv char(4),
       @TDCloture DateTime
AS
BEGIN

     INSERT INTO belterex.PES
         (CpCheptel,
          Cheptel,
          CodeRace,
          TDAnniv,
          TDCloture)
     VALUES
         (@CpCheptel,
          @Cheptel,
          @CodeRace,
          @TDAnniv,
          @TDCloture);

END");

            // This copy uses the same 500/1000 settings as FG_DERNIER_MOIS. With no key on PES,
            // every source row is inserted, duplicates included.
            SqlServerQueryBulkCopyParams bulkCopyParams = new SqlServerQueryBulkCopyParams();
            bulkCopyParams.SourceDBId = LordarenDatabases.EdeOld;
            bulkCopyParams.SourceSqlCountCommand = @"SELECT COUNT(*) FROM belterex.PES;";
            bulkCopyParams.SourceSqlReaderCommand = @"SELECT * FROM belterex.PES;";
            bulkCopyParams.DestinationTableName = @"belterex.PES";
            bulkCopyParams.BatchSize = 500;
            bulkCopyParams.NotifyAfter = 1000;
            bulkCopyParams.TimeOut = 0;
            bulkCopyParams.Options = SqlBulkCopyOptions.Default;
            this.EnqueueBulkCopy(bulkCopyParams);
        }

        private void Create_RFI()
        {
            // RFI also has no primary key; four separate indexes cover lookups by animal, refusal
            // date, refusal code and herd. TDEdt, TDTrt, CpNumPere and NumPere are the only
            // nullable columns.
            this.EnqueueWithInfo(@"CREATE TABLE belterex.RFI (
  CpBovin char(2) COLLATE French_CI_AS NOT NULL,
  Bovin varchar(12) COLLATE French_CI_AS NOT NULL,
  TDRfi date NOT NULL,
  CpCheptel char(2) COLLATE French_CI_AS NOT NULL,
  Cheptel char(8) COLLATE French_CI_AS NOT NULL,
  TDEdt date NULL,
  TDTrt date NULL,
  CodRfi char(2) COLLATE French_CI_AS NOT NULL,
  CpNumMere char(2) COLLATE French_CI_AS NOT NULL,
  NumMere varchar(12) COLLATE French_CI_AS NOT NULL,
  CpNumPere varchar(2) COLLATE French_CI_AS NULL,
  NumPere varchar(12) COLLATE French_CI_AS NULL
)
ON [PRIMARY]");
            this.EnqueueCreateIndex("belterex", "RFI", "RFI_idx", "CpBovin, Bovin");
            this.EnqueueCreateIndex("belterex", "RFI", "RFI_idx2", "TDRfi");
            this.EnqueueCreateIndex("belterex", "RFI", "RFI_idx3", "CodRfi");
            this.EnqueueCreateIndex("belterex", "RFI", "RFI_idx4", "CpCheptel, Cheptel");
            
            this.EnqueueAddTableDescription("belterex", "RFI", "Table des refus de filiation.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "CpBovin", "Code pays du bovin.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "Bovin", "Numéro national du bovin.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "TDRfi", "Date du refus de filiation.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "CpCheptel", "Code pays du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "Cheptel", "Numéro du cheptel.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "TDEdt", "Date d'édition du refus de filiation.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "TDTrt", "Date de traitement du refus de filiation.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "CodRfi", "Code du refus de filiation.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "CpNumMere", "Code pays de la mère génétique concernée.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "NumMere", "Numéro national de la mère génétique concernée.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "CpNumPere", "Code pays du père concerné.");
            this.EnqueueAddColumnDescription("belterex", "RFI", "NumPere", "Numéro national du père concerné.");

            // All three dates arrive as varchar(10) and go through CONVERT style 102 (yyyy.mm.dd).
            // A NULL @TDEdt or @TDTrt converts to NULL, which those columns accept, while a NULL
            // @TDRfi is refused by its NOT NULL column. RTRIM strips trailing spaces from the
            // animal, mother and father numbers, so 'ABC   ' is stored as 'ABC'.
            this.EnqueueWithInfo(@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_RFI
       @CpBovin char(2),
       @Bovin varchar(12),
       @TDRfi varchar(10),
       @CpCheptel char(2),
       @Cheptel char(8),
       @TDEdt varchar(10),
       @TDTrt varchar(10),
       @CodRfi char(2),
       @CpNumMere char(2),
       @NumMere varchar(12),
       @CpNumPere varchar(2),
       @NumPere varchar(12)
AS
BEGIN

     INSERT INTO belterex.RFI
           (CpBovin,
            Bovin,
            TDRfi,
            CpCheptel,
            Cheptel,
            TDEdt,
            TDTrt,
            CodRfi,
            CpNumMere,
            NumMere,
            CpNumPere,
            NumPere)
     VALUES
           (@CpBovin,
            RTRIM(@Bovin),
            CONVERT(date, @TDRfi, 102),
            @CpCheptel,
            @Cheptel,
            CONVERT(date, @TDEdt, 102),
            CONVERT(date, @TDTrt, 102),
            @CodRfi,
            @CpNumMere,
            RTRIM(@NumMere),
            @CpNumPere,
            RTRIM(@NumPere));

END");

            // Unlike the procedure, the bulk copy applies no RTRIM or date conversion, so rows
            // arrive exactly as stored in EdeOld. Batches are 1000 rows, with a notification every
            // 5000.
            SqlServerQueryBulkCopyParams bulkCopyParams = new SqlServerQueryBulkCopyParams();
            bulkCopyParams.SourceDBId = LordarenDatabases.EdeOld;
            bulkCopyParams.SourceSqlCountCommand = @"SELECT COUNT(*) FROM belterex.RFI;";
            bulkCopyParams.SourceSqlReaderCommand = @"SELECT * FROM belterex.RFI;";
            bulkCopyParams.DestinationTableName = @"belterex.RFI";
            bulkCopyParams.BatchSize = 1000;
            bulkCopyParams.NotifyAfter = 5000;
            bulkCopyParams.TimeOut = 0;
            bulkCopyParams.Options = SqlBulkCopyOptions.Default;
            this.EnqueueBulkCopy(bulkCopyParams);
        }
        
        #endregion
    }
}
