/*
 * Creates a `belterex` schema in the IxteMex database. It adds seven tables, each with its
 * descriptions, optional indexes and stored procedures, and fills each one from the same-named
 * table in the EdeOld database. Control runs from the base class into `FillSqlCommands`, which
 * calls one helper per table and then `Create_Views`. Each helper hands its statements to the
 * inherited `Enqueue...` methods in a fixed sequence: CREATE TABLE, indexes, descriptions,
 * procedures, bulk copy. The only state is the constructor's declared requirement on InfraElevage
 * and the list of statements the base class receives. The view reads two of the tables, so it
 * comes last.
 */
using System;
using GallaTor.Data.SqlServer;
using Lordaren.Core.Data;
using Microsoft.Data.SqlClient;

namespace Lordaren.Belterex.Data.Migrations;

/// <summary>
/// Holds no fields of its own. All its behaviour comes from the statements it passes to the
/// inherited helper methods and from the neighbour-database requirement set in the constructor.
/// </summary>
internal class Migrate0000To0001 : BaseSqlServerDapperUpdater
{
    /// <summary>
    /// `serviceProvider` is handed straight to the base constructor together with the target
    /// database id. This class never reads it itself.
    /// </summary>
    public Migrate0000To0001(IServiceProvider serviceProvider)
        : base(LordarenDatabases.IxteMex, serviceProvider)
    {
        // This migration declares a dependency on InfraElevage at 1 before it runs against
        // IxteMex.
        AddNeighborDbRequirement(LordarenDatabases.InfraElevage, 1);
    }

    /// <summary>
    /// No table here has a foreign key, and each procedure touches only the table created in the
    /// same helper. The relative order of the table helpers can therefore change freely.
    /// `Create_Views` is the one exception: it must run after the ANRG and ANRG2 helpers.
    /// </summary>
    protected override void FillSqlCommands()
    {
        // The belterex schema must exist before any of the CREATE statements below, since every
        // object is created inside it.
        EnqueueCreateSchema("belterex", "dbo");

        Create_ANRG();
        Create_ANRG2();
        Create_BOCOGE();
        Create_BOFIGE();
        Create_ECB();
        Create_EVTREPRO();
        Create_GEN();

        // Kept after every table helper because the schema-bound view needs both `belterex.ANRG`
        // and `belterex.ANRG2` to exist when it is created.
        Create_Views();
    }

    /// <summary>
    /// Lays down ANRG in this sequence: table, two indexes, descriptions, the insert procedure,
    /// then the copy from EdeOld. The table and its columns must exist before the index,
    /// description and copy steps can refer to them.
    /// </summary>
    private void Create_ANRG()
    {
        // ANRG has no primary key and no unique index, so the table itself allows repeated rows.
        // The only duplicate check for this table is the IF NOT EXISTS test in
        // `sp_SPTBCH_VS_ANRG`. The bulk copy below does not go through that test.
        EnqueueWithInfo(
@"CREATE TABLE belterex.ANRG (
  CpBovin char(2) COLLATE French_CI_AS NOT NULL,
  Bovin varchar(12) COLLATE French_CI_AS NOT NULL,
  TypRefG char(1) COLLATE French_CI_AS NOT NULL,
  DatPreRG date NOT NULL,
  CodLabo char(4) COLLATE French_CI_AS NOT NULL,
  TypPrel char(1) COLLATE French_CI_AS NOT NULL,
  NatPrel varchar(1) COLLATE French_CI_AS NULL,
  CodIDPr varchar(5) COLLATE French_CI_AS NULL,
  CpChsPR varchar(2) COLLATE French_CI_AS NULL,
  NumChsPr varchar(8) COLLATE French_CI_AS NULL,
  NuRefGen varchar(12) COLLATE French_CI_AS NULL,
  DatRecDemAn date NULL
)
ON [PRIMARY]"
        );

        // Non-unique index on the pair that identifies an animal. It also serves the first two
        // terms of the duplicate test in `sp_SPTBCH_VS_ANRG`.
        EnqueueCreateIndex("belterex", "ANRG", "ANRG_idx", "CpBovin, Bovin");
        // Separate index on `NuRefGen` alone, so a lookup by genetic reference number does not
        // need the animal columns.
        EnqueueCreateIndex("belterex", "ANRG", "ANRG_idx2", "NuRefGen");

        // The description texts are plain data attached to the table and columns. Changing their
        // wording alters no column, type or constraint.
        EnqueueAddTableDescription("belterex", "ANRG", "Table regroupant les prélèvement de sang ou autre tissu sur un animal en vue de l'établissement de ses références génétiques et d'une éventuelle analyse de compatibilité génétique (Jusqu'en mars 2014).");
        EnqueueAddColumnDescription("belterex", "ANRG", "CpBovin", "Code pays du bovin.");
        EnqueueAddColumnDescription("belterex", "ANRG", "Bovin", "N° national du bovin.");
        EnqueueAddColumnDescription("belterex", "ANRG", "TypRefG", "Type de référence génétique.");
        EnqueueAddColumnDescription("belterex", "ANRG", "DatPreRG", "Date de prélèvement RG.");
        EnqueueAddColumnDescription("belterex", "ANRG", "CodLabo", "Code laboratoire.");
        EnqueueAddColumnDescription("belterex", "ANRG", "TypPrel", "Type de prélèvement.");
        EnqueueAddColumnDescription("belterex", "ANRG", "NatPrel", "Nature du prélèvement.");
        EnqueueAddColumnDescription("belterex", "ANRG", "CodIDPr", "Code identifiant préleveur.");
        EnqueueAddColumnDescription("belterex", "ANRG", "CpChsPR", "Code pays du cheptel de prélèvement.");
        EnqueueAddColumnDescription("belterex", "ANRG", "NumChsPr", "N° de cheptel du prélèvement.");
        EnqueueAddColumnDescription("belterex", "ANRG", "NuRefGen", "N° ref génétique.");
        EnqueueAddColumnDescription("belterex", "ANRG", "DatRecDemAn", "Date de réception de la demande d’analyse.");

        // Inserts a row only when no row already has the same `CpBovin`, `Bovin` and `NuRefGen`.
        // With ANSI null comparison, a NULL `@NuRefGen` matches no existing row, so such a call
        // always inserts. `@DatPreRG` and `@DatRecDemAn` arrive as datetime but land in date
        // columns, so the time part is dropped: for example, 2014-03-05 14:30 is stored as
        // 2014-03-05.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_ANRG
       @CpBovin char(2),
       @Bovin varchar(12),
       @TypRefG char(1),
       @DatPreRG datetime,
       @CodLabo char(4),
       @TypPrel char(1),
       @NatPrel varchar(1),
       @CodIDPr varchar(5),
       @CpChsPR varchar(2),
       @NumChsPr varchar(8),
       @NuRefGen varchar(12),
       @DatRecDemAn datetime
AS
BEGIN

     IF NOT EXISTS(SELECT * FROM belterex.ANRG
                   WHERE CpBovin=@CpBovin
                     AND Bovin=@Bovin
                     AND NuRefGen=@NuRefGen)

     BEGIN

       INSERT INTO belterex.ANRG
           (CpBovin,
            Bovin,
            TypRefG,
            DatPreRG,
            CodLabo,
            TypPrel,
            NatPrel,
            CodIDPr,
            CpChsPR,
            NumChsPr,
            NuRefGen,
            DatRecDemAn)
       VALUES
           (@CpBovin,
            @Bovin,
            @TypRefG,
            @DatPreRG,
            @CodLabo,
            @TypPrel,
            @NatPrel,
            @CodIDPr,
            @CpChsPR,
            @NumChsPr,
            @NuRefGen,
            @DatRecDemAn);

     END

END"
        );

        // `SELECT *` hands columns over in the source table's order. If no column mappings are
        // set, the source order must match the column order of the CREATE TABLE above. With no key
        // on ANRG, any repeated source rows are copied as they are. A `TimeOut` of zero, as
        // `SqlBulkCopy` reads it, means no time limit. `NotifyAfter` 2500 equals five batches of
        // 500.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.ANRG;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.ANRG;",
                DestinationTableName = "belterex.ANRG",
                BatchSize = 500,
                NotifyAfter = 2500,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Same sequence as ANRG, except the table carries a composite primary key and has no extra
    /// indexes.
    /// </summary>
    private void Create_ANRG2()
    {
        // The clustered primary key spans six columns, so one animal can have many rows that
        // differ by laboratory, sample number, analysis type or date. With `IGNORE_DUP_KEY` OFF, a
        // second row with all six values equal is rejected with an error rather than skipped.
        EnqueueWithInfo(
@"CREATE TABLE belterex.ANRG2 (
  CpBovin char(2) COLLATE French_CI_AS NOT NULL,
  Bovin varchar(12) COLLATE French_CI_AS NOT NULL,
  LaEcha char(4) COLLATE French_CI_AS NOT NULL,
  NuEcha varchar(20) COLLATE French_CI_AS NOT NULL,
  TypAna char(1) COLLATE French_CI_AS NOT NULL,
  DatAna date NOT NULL,
  LaPrel varchar(4) COLLATE French_CI_AS NULL,
  NuPrel varchar(20) COLLATE French_CI_AS NULL,
  CONSTRAINT ANRG2_pk PRIMARY KEY CLUSTERED (CpBovin, Bovin, LaEcha, NuEcha, TypAna, DatAna)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]"
        );

        // The analysis-type codes given for `TypAna` are text only. The char(1) column has no
        // CHECK constraint and accepts any single character.
        EnqueueAddTableDescription("belterex", "ANRG2", "Table regroupant les prélèvement de sang ou autre tissu sur un animal en vue de l'établissement de ses références génétiques et d'une éventuelle analyse de compatibilité génétique (A partir de mars 2014).");
        EnqueueAddColumnDescription("belterex", "ANRG2", "CpBovin", "Code pays du bovin.");
        EnqueueAddColumnDescription("belterex", "ANRG2", "Bovin", "N° national du bovin.");
        EnqueueAddColumnDescription("belterex", "ANRG2", "LaEcha", "Code laboratoire de l'analyse de l'échantillon.");
        EnqueueAddColumnDescription("belterex", "ANRG2", "NuEcha", "Numéro de l'échantillon (référence génétique).");
        EnqueueAddColumnDescription("belterex", "ANRG2", "TypAna", "Type d'analyse : [1] Groupe Sanguin; [2] Microsatellites; [3] SNP.");
        EnqueueAddColumnDescription("belterex", "ANRG2", "DatAna", "Date de l'analyse.");
        EnqueueAddColumnDescription("belterex", "ANRG2", "LaPrel", "Code laboratoire du prélèvement");
        EnqueueAddColumnDescription("belterex", "ANRG2", "NuPrel", "Numéro de prélèvement.");

        // Tests all six key columns before inserting, so a repeat call with the same key is
        // skipped instead of failing. Pass `@DatAna` without a time part: the test compares the
        // stored date against the full datetime, while the insert keeps only the date. For
        // example, 2014-03-05 10:00 matches no stored 2014-03-05 row in the test, yet it is stored
        // as 2014-03-05.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_ANRG2
       @CpBovin char(2),
       @Bovin varchar(12),
       @LaEcha char(4),
       @NuEcha varchar(20),
       @TypAna char(1),
       @DatAna datetime,
       @LaPrel varchar(4),
       @NuPrel varchar(20)
AS
BEGIN

     IF NOT EXISTS(SELECT * FROM belterex.ANRG2
                   WHERE CpBovin=@CpBovin
                     AND Bovin=@Bovin
                     AND LaEcha=@LaEcha
                     AND NuEcha=@NuEcha
                     AND TypAna=@TypAna
                     AND DatAna=@DatAna)

     BEGIN

       INSERT INTO belterex.ANRG2
           (CpBovin,
            Bovin,
            LaEcha,
            NuEcha,
            TypAna,
            DatAna,
            LaPrel,
            NuPrel)
       VALUES
           (@CpBovin,
            @Bovin,
            @LaEcha,
            @NuEcha,
            @TypAna,
            @DatAna,
            @LaPrel,
            @NuPrel);

     END

END"
        );

        // Because ANRG2 has a primary key, any rows in the EdeOld table that repeat the six key
        // values make this copy fail with a duplicate-key error. Such rows are not merged.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.ANRG2;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.ANRG2;",
                DestinationTableName = "belterex.ANRG2",
                BatchSize = 500,
                NotifyAfter = 2500,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// BOCOGE is built in the usual sequence, with six indexes and a procedure that always inserts.
    /// </summary>
    private void Create_BOCOGE()
    {
        // No primary key, so the same compatibility test can be stored more than once. `DCRE` and
        // `DMAJ` use datetime2(0), which keeps whole seconds only.
        EnqueueWithInfo(
@"CREATE TABLE belterex.BOCOGE (
  COPAIP char(2) COLLATE French_CI_AS NOT NULL,
  NUNATI varchar(12) COLLATE French_CI_AS NOT NULL,
  COPAMT char(2) COLLATE French_CI_AS NULL,
  NUNAMT varchar(12) COLLATE French_CI_AS NULL,
  COPAPT char(2) COLLATE French_CI_AS NULL,
  NUNAPT varchar(12) COLLATE French_CI_AS NULL,
  TYRFGE char(1) COLLATE French_CI_AS NOT NULL,
  DDTECG date NULL,
  COCADE varchar(1) COLLATE French_CI_AS NULL,
  CLRGAN varchar(4) COLLATE French_CI_AS NULL,
  NURGAN varchar(12) COLLATE French_CI_AS NULL,
  CLRGMT varchar(4) COLLATE French_CI_AS NULL,
  NURGMT varchar(12) COLLATE French_CI_AS NULL,
  CLRGPT varchar(4) COLLATE French_CI_AS NULL,
  NURGPT varchar(12) COLLATE French_CI_AS NULL,
  COLTCG char(4) COLLATE French_CI_AS NOT NULL,
  CORTCG char(1) COLLATE French_CI_AS NOT NULL,
  DARTCG date NOT NULL,
  DCRE datetime2(0) NOT NULL,
  DMAJ datetime2(0) NOT NULL,
  COOC char(4) COLLATE French_CI_AS NOT NULL,
  COSI char(1) COLLATE French_CI_AS NOT NULL,
  COSU char(1) COLLATE French_CI_AS NOT NULL
)
ON [PRIMARY]"
        );

        // Six non-unique indexes, one per country-and-number or laboratory-and-reference pair.
        // This allows lookups by the animal, the tested mother or the tested father, and by each
        // of their genetic references.
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx", "COPAIP, NUNATI");
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx2", "COPAMT, NUNAMT");
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx3", "COPAPT, NUNAPT");
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx4", "CLRGAN, NURGAN");
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx5", "CLRGMT, NURGMT");
        EnqueueCreateIndex("belterex", "BOCOGE", "BOCOGE_idx6", "CLRGPT, NURGPT");

        EnqueueAddTableDescription("belterex", "BOCOGE", "Table SIG des compatibilités génétiques.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COPAIP", "Code pays de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NUNATI", "Numéro de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COPAMT", "Code pays de la mère testée.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NUNAMT", "Numéro de la mère testée.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COPAPT", "Code pays du père testé.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NUNAPT", "Numéro du père testé.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "TYRFGE", "Type de référence génétique.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "DDTECG", "N/A");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COCADE", "N/A");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "CLRGAN", "Code laboratoire de la référence génétique de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NURGAN", "Référence génétique de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "CLRGMT", "Code laboratoire de la référence génétique de la mère testée.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NURGMT", "Référence génétique de la mère testée.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "CLRGPT", "Code laboratoire de la référence génétique du père testé.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "NURGPT", "Référence génétique du père testé.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COLTCG", "Code laboratoire du test de compatibilité génétique.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "CORTCG", "Code résultat du test de compatibilité génétique.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "DARTCG", "Date du résultat du test de compatibilité génétique.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "DCRE", "Date de création SIG.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "DMAJ", "Date de mise à jour SIG.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COOC", "Code Organisme Collecteur SIG.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COSI", "Code Site SIG.");
        EnqueueAddColumnDescription("belterex", "BOCOGE", "COSU", "Code de suppression SIG.");

        // Has no existence check, so every call adds a row, and the keyless table keeps repeats.
        // Mother and father country or number values that are empty or all spaces become NULL: for
        // example, `@COPAMT` = '  ' trims to '' and is set to NULL. A NULL input stays NULL,
        // because RTRIM(NULL)='' is not true. The CASTs round `@DCRE` and `@DMAJ` to the nearest
        // second. `@DDTECG` and `@DARTCG` lose their time part when stored in date columns.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_X_BOCOGE_67
       @COPAIP char(2),
       @NUNATI varchar(12),
       @COPAMT char(2),
       @NUNAMT varchar(12),
       @COPAPT char(2),
       @NUNAPT varchar(12),
       @TYRFGE char(1),
       @DDTECG datetime,
       @COCADE varchar(1),
       @CLRGAN varchar(4),
       @NURGAN varchar(12),
       @CLRGMT varchar(4),
       @NURGMT varchar(12),
       @CLRGPT varchar(4),
       @NURGPT varchar(12),
       @COLTCG char(4),
       @CORTCG char(1),
       @DARTCG datetime,
       @DCRE datetime,
       @DMAJ datetime,
       @COOC char(4),
       @COSI char(1),
       @COSU char(1)
AS
BEGIN

     IF (RTRIM(@COPAMT)='') SET @COPAMT=NULL;
     IF (RTRIM(@NUNAMT)='') SET @NUNAMT=NULL;
     IF (RTRIM(@COPAPT)='') SET @COPAPT=NULL;
     IF (RTRIM(@NUNAPT)='') SET @NUNAPT=NULL;

     INSERT INTO belterex.BOCOGE
           (COPAIP,
            NUNATI,
            COPAMT,
            NUNAMT,
            COPAPT,
            NUNAPT,
            TYRFGE,
            DDTECG,
            COCADE,
            CLRGAN,
            NURGAN,
            CLRGMT,
            NURGMT,
            CLRGPT,
            NURGPT,
            COLTCG,
            CORTCG,
            DARTCG,
            DCRE,
            DMAJ,
            COOC,
            COSI,
            COSU)
     VALUES
           (@COPAIP,
            @NUNATI,
            @COPAMT,
            @NUNAMT,
            @COPAPT,
            @NUNAPT,
            @TYRFGE,
            @DDTECG,
            @COCADE,
            @CLRGAN,
            @NURGAN,
            @CLRGMT,
            @NURGMT,
            @CLRGPT,
            @NURGPT,
            @COLTCG,
            @CORTCG,
            @DARTCG,
            CAST(@DCRE AS datetime2(0)),
            CAST(@DMAJ AS datetime2(0)),
            @COOC,
            @COSI,
            @COSU);

END"
        );

        // Copies BOCOGE from EdeOld. The same column-order rule applies as for ANRG, and with no
        // key, duplicate source rows come across unchanged.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.BOCOGE;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.BOCOGE;",
                DestinationTableName = "belterex.BOCOGE",
                BatchSize = 500,
                NotifyAfter = 2500,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Creates BOFIGE, one row per animal per end-of-gestation date.
    /// </summary>
    private void Create_BOFIGE()
    {
        // The primary key on country, animal number and `DAFIGE` allows at most one row per animal
        // per calendar date. Two events for the same animal on the same day cannot both be stored.
        EnqueueWithInfo(
@"CREATE TABLE belterex.BOFIGE (
  COPAIP char(2) COLLATE French_CI_AS NOT NULL,
  NUNATI varchar(12) COLLATE French_CI_AS NOT NULL,
  DAFIGE date NOT NULL,
  COCOFG char(1) COLLATE French_CI_AS NULL,
  RGFIGE int NULL,
  COPCFG varchar(2) COLLATE French_CI_AS NULL,
  NUCHFG varchar(12) COLLATE French_CI_AS NULL,
  COFGMU char(1) COLLATE French_CI_AS NULL,
  COFIGE char(1) COLLATE French_CI_AS NULL,
  RAVELA int NULL,
  DCRE datetime2(0) NOT NULL,
  DMAJ datetime2(0) NOT NULL,
  COOC char(4) COLLATE French_CI_AS NOT NULL,
  COSI char(1) COLLATE French_CI_AS NOT NULL,
  COSU char(1) COLLATE French_CI_AS NOT NULL,
  CONSTRAINT BOFIGE_pk PRIMARY KEY CLUSTERED (COPAIP, NUNATI, DAFIGE)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]"
        );

        EnqueueAddTableDescription("belterex", "BOFIGE", "Table SIG des fins de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COPAIP", "Code pays de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "NUNATI", "Numéro de l'animal.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "DAFIGE", "Date de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COCOFG", "Code de condition de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "RGFIGE", "Rang de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COPCFG", "Code pays du cheptel de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "NUCHFG", "Numéro du cheptel de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COFGMU", "Code de fin de gestation multiple.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COFIGE", "Code de fin de gestation.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "RAVELA", "Rang de vêlage.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "DCRE", "Date de création SIG.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "DMAJ", "Date de mise à jour SIG.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COOC", "Code Organisme Collecteur SIG.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COSI", "Code Site SIG.");
        EnqueueAddColumnDescription("belterex", "BOFIGE", "COSU", "Code de suppression SIG.");

        // Inserts with no existence check, so a call that repeats an animal and date fails on
        // `BOFIGE_pk` instead of being ignored. `@DAFIGE` is reduced to its date, which means
        // 08:00 and 17:00 on the same day collide. `NUNATI` is stored right-trimmed, so 'FR123 '
        // becomes 'FR123'. The key comparison already ignores trailing spaces, so the trimming
        // does not change which rows collide.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_X_BOFIGE_67
       @COPAIP char(2),
       @NUNATI varchar(12),
       @DAFIGE datetime,
       @COCOFG char(1),
       @RGFIGE int,
       @COPCFG varchar(2),
       @NUCHFG varchar(12),
       @COFGMU char(1),
       @COFIGE char(1),
       @RAVELA int,
       @DCRE datetime,
       @DMAJ datetime,
       @COOC char(4),
       @COSI char(1),
       @COSU char(1)
AS
BEGIN

     INSERT INTO belterex.BOFIGE
           (COPAIP,
            NUNATI,
            DAFIGE,
            COCOFG,
            RGFIGE,
            COPCFG,
            NUCHFG,
            COFGMU,
            COFIGE,
            RAVELA,
            DCRE,
            DMAJ,
            COOC,
            COSI,
            COSU)
      VALUES
           (@COPAIP,
            RTRIM(@NUNATI),
            @DAFIGE,
            @COCOFG,
            @RGFIGE,
            @COPCFG,
            @NUCHFG,
            @COFGMU,
            @COFIGE,
            @RAVELA,
            CAST(@DCRE AS datetime2(0)),
            CAST(@DMAJ AS datetime2(0)),
            @COOC,
            @COSI,
            @COSU);

END"
        );

        // A copy that brings rows repeating the `BOFIGE_pk` values stops with a duplicate-key
        // error.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.BOFIGE;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.BOFIGE;",
                DestinationTableName = "belterex.BOFIGE",
                BatchSize = 500,
                NotifyAfter = 2500,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Creates ECB, the contract table, keyed by herd, contract start date, breed and contract
    /// type.
    /// </summary>
    private void Create_ECB()
    {
        // The primary key has five columns. The same herd can hold several contracts that differ
        // by start date, breed or contract type. `CodeFinContrat` and `TDFinCon` may be NULL, for
        // a contract with no end recorded.
        EnqueueWithInfo(
@"CREATE TABLE belterex.ECB (
  CpCheptel char(2) COLLATE French_CI_AS NOT NULL,
  Cheptel char(8) COLLATE French_CI_AS NOT NULL,
  TDDebCon date NOT NULL,
  CodeRace char(2) COLLATE French_CI_AS NOT NULL,
  TypeContrat char(1) COLLATE French_CI_AS NOT NULL,
  CodeCps varchar(4) COLLATE French_CI_AS NULL,
  TypeProg varchar(2) COLLATE French_CI_AS NULL,
  CodeFinContrat varchar(2) COLLATE French_CI_AS NULL,
  TDFinCon date NULL,
  CONSTRAINT ECB_pk PRIMARY KEY CLUSTERED (CpCheptel, Cheptel, TDDebCon, CodeRace, TypeContrat)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]"
        );

        EnqueueAddTableDescription("belterex", "ECB", "Table des contrats CPB.");
        EnqueueAddColumnDescription("belterex", "ECB", "CpCheptel", "Code pays du cheptel.");
        EnqueueAddColumnDescription("belterex", "ECB", "Cheptel", "Numéro du cheptel.");
        EnqueueAddColumnDescription("belterex", "ECB", "TDDebCon", "Date de début du contrat.");
        EnqueueAddColumnDescription("belterex", "ECB", "CodeRace", "Code race du contrat ou 'TR'.");
        EnqueueAddColumnDescription("belterex", "ECB", "TypeContrat", "Type de contrat.");
        EnqueueAddColumnDescription("belterex", "ECB", "CodeCps", "Centre de production de semence concerné par le contrat de testage.");
        EnqueueAddColumnDescription("belterex", "ECB", "TypeProg", "Type de programme de testage.");
        EnqueueAddColumnDescription("belterex", "ECB", "CodeFinContrat", "Code de fin de contrat.");
        EnqueueAddColumnDescription("belterex", "ECB", "TDFinCon", "Date de fin du contrat.");

        // Dates arrive as text and are parsed with CONVERT style 102, the yyyy.mm.dd form:
        // '2014.03.05' becomes 2014-03-05. A NULL `@TDFinCon` gives a NULL end date. Text that
        // does not parse raises a conversion error, and no row is inserted. There is no existence
        // check, so repeating a key fails on `ECB_pk`.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_ECB
       @CpCheptel char(2),
       @Cheptel char(8),
       @TDDebCon varchar(10),
       @CodeRace char(2),
       @TypeContrat char(1),
       @CodeCps varchar(4),
       @TypeProg varchar(2),
       @CodeFinContrat varchar(2),
       @TDFinCon varchar(10)
AS
BEGIN

     INSERT INTO belterex.ECB
         (CpCheptel,
          Cheptel,
          TDDebCon,
          CodeRace,
          TypeContrat,
          CodeCps,
          TypeProg,
          CodeFinContrat,
          TDFinCon)
     VALUES
         (@CpCheptel,
          @Cheptel,
          CONVERT(date, @TDDebCon, 102),
          @CodeRace,
          @TypeContrat,
          @CodeCps,
          @TypeProg,
          @CodeFinContrat,
          CONVERT(date, @TDFinCon, 102));

END"
        );

        // `NotifyAfter` 1000 here equals two batches of 500, versus five batches for the tables
        // above.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.ECB;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.ECB;",
                DestinationTableName = "belterex.ECB",
                BatchSize = 500,
                NotifyAfter = 1000,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Builds EVTREPRO with one index, one reclassifying update procedure and four insert
    /// procedures that differ only in how they fill defaults and `TypeEven`.
    /// </summary>
    private void Create_EVTREPRO()
    {
        // The seven-column primary key (calf, mother, bull, event date) makes one row per such
        // combination. `PaysMer`, `NumMer`, `PaysTau`, `NumTau` and `TermeInf` are NOT NULL, so an
        // insert missing any of them fails. `Utilise` and `IAPrem` are bit NOT NULL, which is why
        // the procedures default them to 0.
        EnqueueWithInfo(
@"CREATE TABLE belterex.EVTREPRO (
  RacTau char(2) COLLATE French_CI_AS NOT NULL,
  TDEven date NOT NULL,
  TDFinSail date NULL,
  NatSail int NULL,
  NomTau varchar(10) COLLATE French_CI_AS NULL,
  NomMer varchar(10) COLLATE French_CI_AS NULL,
  TypeEven char(2) COLLATE French_CI_AS NOT NULL,
  NumBul varchar(15) COLLATE French_CI_AS NULL,
  PaysCheptel varchar(2) COLLATE French_CI_AS NULL,
  Cheptel varchar(8) COLLATE French_CI_AS NULL,
  PaysMer char(2) COLLATE French_CI_AS NOT NULL,
  NumMer varchar(12) COLLATE French_CI_AS NOT NULL,
  PaysTau char(2) COLLATE French_CI_AS NOT NULL,
  NumTau varchar(12) COLLATE French_CI_AS NOT NULL,
  PaysBovin char(2) COLLATE French_CI_AS NOT NULL,
  Bovin varchar(12) COLLATE French_CI_AS NOT NULL,
  NuTraTau varchar(5) COLLATE French_CI_AS NULL,
  RaceMer char(2) COLLATE French_CI_AS NOT NULL,
  TermeSup date NULL,
  TermeInf date NOT NULL,
  Utilise bit NOT NULL,
  IAPrem bit NOT NULL,
  OrgSIG char(4) COLLATE French_CI_AS NOT NULL,
  TDCrea date NOT NULL,
  CONSTRAINT EVTREPRO_pk PRIMARY KEY CLUSTERED (PaysBovin, Bovin, PaysMer, NumMer, PaysTau, NumTau, TDEven)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]"
        );

        // Non-unique index on `TypeEven`. It supports the `TypeEven='MN'` filter in
        // `sp_SPTBAF_VS_EVTME`.
        EnqueueCreateIndex("belterex", "EVTREPRO", "EVTREPRO_idx", "TypeEven");

        EnqueueAddTableDescription("belterex", "EVTREPRO", "Table des évènements de reproduction (bovins).");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "RacTau", "Race du taureau.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TDEven", "Date de l'évènement.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TDFinSail", "Date de fin de saillie.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NatSail", "Nature de la saillie.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NomTau", "Nom du taureau.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NomMer", "Nom de la mère.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TypeEven", "Type d'évènement.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NumBul", "Numéro de bulletin.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "PaysCheptel", "Code pays du cheptel.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "Cheptel", "Numéro du cheptel.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "PaysMer", "Code pays de la mère.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NumMer", "Numéro national de la mère.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "PaysTau", "Code pays du taureau.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NumTau", "Numéro national du taureau.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "PaysBovin", "Code pays du bovin.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "Bovin", "Numéro national du bovin.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "NuTraTau", "Numéro de travail IE du taureau.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "RaceMer", "Race de la mère.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TermeSup", "Date du terme supérieur.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TermeInf", "Date du terme inférieur.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "Utilise", "Indique si l'évènement est utilisé.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "IAPrem", "Indique si l'évènement est une première IA.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "OrgSIG", "Organisme SIG de l'apport de l'évènement.");
        EnqueueAddColumnDescription("belterex", "EVTREPRO", "TDCrea", "Date de création de l'évènement.");

        // Takes no parameters and scans the whole table. Every 'MN' event with no herd becomes
        // 'ME'; 'MN' rows that have a herd are left unchanged. Running it again changes nothing
        // more, since converted rows no longer match.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBAF_VS_EVTME
AS
BEGIN

     UPDATE belterex.EVTREPRO
     SET TypeEven='ME'
     WHERE ((Cheptel is NULL) and (TypeEven='MN'));

END"
        );

        // Stores the event with the `@TypeEven` it receives. NULL `@Utilise` and `@IAPrem` become
        // 0, and `@IAPrem` above 1 becomes 1; an int stored in a bit column turns any other
        // nonzero value into 1 as well. The count over the seven key columns skips a repeat rather
        // than failing on the key. A NULL key parameter matches nothing in the count, so it
        // reaches the insert and fails there on the NOT NULL column.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_EVTIA
       @RacTau char(2),
       @TDEven varchar(10),
       @TDFinSail varchar(10),
       @NatSail int,
       @NomTau varchar(10),
       @NomMer varchar(10),
       @TypeEven char(2),
       @NumBul varchar(15),
       @PaysCheptel varchar(2),
       @Cheptel varchar(8),
       @PaysMer char(2),
       @NumMer varchar(12),
       @PaysTau char(2),
       @NumTau varchar(12),
       @PaysBovin char(2),
       @Bovin varchar(12),
       @NuTraTau varchar(5),
       @RaceMer char(2),
       @TermeSup varchar(10),
       @TermeInf varchar(10),
       @Utilise int,
       @IAPrem int,
       @OrgSIG char(4),
       @TDCrea varchar(30)
AS
BEGIN

     IF (@Utilise is NULL) SET @Utilise=0;
     IF (@IAPrem is NULL) SET @IAPrem=0;
     IF (@IAPrem > 1) SET @IAPrem=1;

     DECLARE @NbEvt int;
     SELECT @NbEvt = (SELECT COUNT(*) FROM belterex.EVTREPRO
                      WHERE (PaysBovin=@PaysBovin)
                        AND (Bovin=@Bovin)
                        AND (PaysMer=@PaysMer)
                        AND (NumMer=@NumMer)
                        AND (PaysTau=@PaysTau)
                        AND (NumTau=@NumTau)
                        AND (TDEven=CONVERT(datetime, @TDEven, 102))
                     )

     IF (@NbEvt=0)
     BEGIN
          INSERT INTO belterex.EVTREPRO
                 (RacTau,
                  TDEven,
                  TDFinSail,
                  NatSail,
                  NomTau,
                  NomMer,
                  TypeEven,
                  NumBul,
                  PaysCheptel,
                  Cheptel,
                  PaysMer,
                  NumMer,
                  PaysTau,
                  NumTau,
                  PaysBovin,
                  Bovin,
                  NuTraTau,
                  RaceMer,
                  TermeSup,
                  TermeInf,
                  Utilise,
                  IAPrem,
                  OrgSIG,
                  TDCrea)
          VALUES
                 (@RacTau,
                  CONVERT(date, @TDEven, 102),
                  CONVERT(date, @TDFinSail, 102),
                  @NatSail,
                  @NomTau,
                  @NomMer,
                  @TypeEven,
                  @NumBul,
                  @PaysCheptel,
                  @Cheptel,
                  @PaysMer,
                  @NumMer,
                  @PaysTau,
                  @NumTau,
                  @PaysBovin,
                  @Bovin,
                  @NuTraTau,
                  @RaceMer,
                  CONVERT(date, @TermeSup, 102),
                  CONVERT(date, @TermeInf, 102),
                  @Utilise,
                  @IAPrem,
                  @OrgSIG,
                  CONVERT(date, @TDCrea, 102));
     END

END"
        );

        // Always stores 'ME' and ignores `@TypeEven`. A missing mother is replaced with the animal
        // itself: `@PaysMer`/`@NumMer` take `@PaysBovin`/`@Bovin`, and `@RaceMer` becomes '00'.
        // These substitutions happen before the duplicate count, so the count looks for the
        // substituted mother. Example: calf FR 123 with no mother is checked and stored with
        // mother FR 123.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_EVTME
       @RacTau char(2),
       @TDEven varchar(10),
       @TDFinSail varchar(10),
       @NatSail int,
       @NomTau varchar(10),
       @NomMer varchar(10),
       @TypeEven char(2),
       @NumBul varchar(15),
       @PaysCheptel varchar(2),
       @Cheptel varchar(8),
       @PaysMer char(2),
       @NumMer varchar(12),
       @PaysTau char(2),
       @NumTau varchar(12),
       @PaysBovin char(2),
       @Bovin varchar(12),
       @NuTraTau varchar(5),
       @RaceMer char(2),
       @TermeSup varchar(10),
       @TermeInf varchar(10),
       @Utilise int,
       @IAPrem int,
       @OrgSIG char(4),
       @TDCrea varchar(30)
AS
BEGIN

     IF (@Utilise is NULL) SET @Utilise=0;
     IF (@IAPrem is NULL) SET @IAPrem=0;
     IF (@IAPrem > 1) SET @IAPrem=1;
     IF (@PaysMer is NULL) SET @PaysMer=@PaysBovin;
     IF (@NumMer is NULL) SET @NumMer=@Bovin;
     IF (@RaceMer is NULL) SET @RaceMer='00';

     DECLARE @NbEvt int;
     SELECT @NbEvt = (SELECT COUNT(*) FROM belterex.EVTREPRO
                      WHERE (PaysBovin=@PaysBovin)
                        AND (Bovin=@Bovin)
                        AND (PaysMer=@PaysMer)
                        AND (NumMer=@NumMer)
                        AND (PaysTau=@PaysTau)
                        AND (NumTau=@NumTau)
                        AND (TDEven=CONVERT(datetime, @TDEven, 102))
                     )

     IF (@NbEvt=0)
     BEGIN
          INSERT INTO belterex.EVTREPRO
                 (RacTau,
                  TDEven,
                  TDFinSail,
                  NatSail,
                  NomTau,
                  NomMer,
                  TypeEven,
                  NumBul,
                  PaysCheptel,
                  Cheptel,
                  PaysMer,
                  NumMer,
                  PaysTau,
                  NumTau,
                  PaysBovin,
                  Bovin,
                  NuTraTau,
                  RaceMer,
                  TermeSup,
                  TermeInf,
                  Utilise,
                  IAPrem,
                  OrgSIG,
                  TDCrea)
          VALUES
                 (@RacTau,
                  CONVERT(date, @TDEven, 102),
                  CONVERT(date, @TDFinSail, 102),
                  @NatSail,
                  @NomTau,
                  @NomMer,
                  'ME',
                  @NumBul,
                  @PaysCheptel,
                  @Cheptel,
                  @PaysMer,
                  @NumMer,
                  @PaysTau,
                  @NumTau,
                  @PaysBovin,
                  @Bovin,
                  @NuTraTau,
                  @RaceMer,
                  CONVERT(date, @TermeSup, 102),
                  CONVERT(date, @TermeInf, 102),
                  @Utilise,
                  @IAPrem,
                  @OrgSIG,
                  CONVERT(date, @TDCrea, 102));
     END

END"
        );

        // Same as `sp_SPTBCH_VS_EVTIA`, except a NULL `@TDFinSail` takes `@TDEven`. The
        // end-of-service date then equals the event date, for example '2014.03.05' for both,
        // instead of NULL.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_EVTMN
       @RacTau char(2),
       @TDEven varchar(10),
       @TDFinSail varchar(10),
       @NatSail int,
       @NomTau varchar(10),
       @NomMer varchar(10),
       @TypeEven char(2),
       @NumBul varchar(15),
       @PaysCheptel varchar(2),
       @Cheptel varchar(8),
       @PaysMer char(2),
       @NumMer varchar(12),
       @PaysTau char(2),
       @NumTau varchar(12),
       @PaysBovin char(2),
       @Bovin varchar(12),
       @NuTraTau varchar(5),
       @RaceMer char(2),
       @TermeSup varchar(10),
       @TermeInf varchar(10),
       @Utilise int,
       @IAPrem int,
       @OrgSIG char(4),
       @TDCrea varchar(30)
AS
BEGIN

     IF (@Utilise is NULL) SET @Utilise=0;
     IF (@IAPrem is NULL) SET @IAPrem=0;
     IF (@IAPrem > 1) SET @IAPrem=1;
     IF (@TDFinSail is NULL) SET @TDFinSail=@TDEven;

     DECLARE @NbEvt int;
     SELECT @NbEvt = (SELECT COUNT(*) FROM belterex.EVTREPRO
                      WHERE (PaysBovin=@PaysBovin)
                        AND (Bovin=@Bovin)
                        AND (PaysMer=@PaysMer)
                        AND (NumMer=@NumMer)
                        AND (PaysTau=@PaysTau)
                        AND (NumTau=@NumTau)
                        AND (TDEven=CONVERT(datetime, @TDEven, 102))
                     )

     IF (@NbEvt=0)
     BEGIN
          INSERT INTO belterex.EVTREPRO
                 (RacTau,
                  TDEven,
                  TDFinSail,
                  NatSail,
                  NomTau,
                  NomMer,
                  TypeEven,
                  NumBul,
                  PaysCheptel,
                  Cheptel,
                  PaysMer,
                  NumMer,
                  PaysTau,
                  NumTau,
                  PaysBovin,
                  Bovin,
                  NuTraTau,
                  RaceMer,
                  TermeSup,
                  TermeInf,
                  Utilise,
                  IAPrem,
                  OrgSIG,
                  TDCrea)
          VALUES
                 (@RacTau,
                  CONVERT(date, @TDEven, 102),
                  CONVERT(date, @TDFinSail, 102),
                  @NatSail,
                  @NomTau,
                  @NomMer,
                  @TypeEven,
                  @NumBul,
                  @PaysCheptel,
                  @Cheptel,
                  @PaysMer,
                  @NumMer,
                  @PaysTau,
                  @NumTau,
                  @PaysBovin,
                  @Bovin,
                  @NuTraTau,
                  @RaceMer,
                  CONVERT(date, @TermeSup, 102),
                  CONVERT(date, @TermeInf, 102),
                  @Utilise,
                  @IAPrem,
                  @OrgSIG,
                  CONVERT(date,@TDCrea, 102));
     END

END"
        );

        // Its body matches `sp_SPTBCH_VS_EVTIA`: the same defaults, the same duplicate count, and
        // `@TypeEven` stored as given. It is kept under a separate name.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_EVTTE
       @RacTau char(2),
       @TDEven varchar(10),
       @TDFinSail varchar(10),
       @NatSail int,
       @NomTau varchar(10),
       @NomMer varchar(10),
       @TypeEven char(2),
       @NumBul varchar(15),
       @PaysCheptel varchar(2),
       @Cheptel varchar(8),
       @PaysMer char(2),
       @NumMer varchar(12),
       @PaysTau char(2),
       @NumTau varchar(12),
       @PaysBovin char(2),
       @Bovin varchar(12),
       @NuTraTau varchar(5),
       @RaceMer char(2),
       @TermeSup varchar(10),
       @TermeInf varchar(10),
       @Utilise int,
       @IAPrem int,
       @OrgSIG char(4),
       @TDCrea varchar(30)
AS
BEGIN

     IF (@Utilise is NULL) SET @Utilise=0;
     IF (@IAPrem is NULL) SET @IAPrem=0;
     IF (@IAPrem > 1) SET @IAPrem=1;

     DECLARE @NbEvt int;
     SELECT @NbEvt = (SELECT COUNT(*) FROM belterex.EVTREPRO
                      WHERE (PaysBovin=@PaysBovin)
                        AND (Bovin=@Bovin)
                        AND (PaysMer=@PaysMer)
                        AND (NumMer=@NumMer)
                        AND (PaysTau=@PaysTau)
                        AND (NumTau=@NumTau)
                        AND (TDEven=CONVERT(datetime, @TDEven, 102))
                     )

     IF (@NbEvt=0)
     BEGIN
          INSERT INTO belterex.EVTREPRO
                 (RacTau,
                  TDEven,
                  TDFinSail,
                  NatSail,
                  NomTau,
                  NomMer,
                  TypeEven,
                  NumBul,
                  PaysCheptel,
                  Cheptel,
                  PaysMer,
                  NumMer,
                  PaysTau,
                  NumTau,
                  PaysBovin,
                  Bovin,
                  NuTraTau,
                  RaceMer,
                  TermeSup,
                  TermeInf,
                  Utilise,
                  IAPrem,
                  OrgSIG,
                  TDCrea)
          VALUES
                 (@RacTau,
                  CONVERT(date, @TDEven, 102),
                  CONVERT(date, @TDFinSail, 102),
                  @NatSail,
                  @NomTau,
                  @NomMer,
                  @TypeEven,
                  @NumBul,
                  @PaysCheptel,
                  @Cheptel,
                  @PaysMer,
                  @NumMer,
                  @PaysTau,
                  @NumTau,
                  @PaysBovin,
                  @Bovin,
                  @NuTraTau,
                  @RaceMer,
                  CONVERT(date, @TermeSup, 102),
                  CONVERT(date, @TermeInf, 102),
                  @Utilise,
                  @IAPrem,
                  @OrgSIG,
                  CONVERT(date,@TDCrea, 102));
     END

END"
        );

        // EVTREPRO and GEN use batches of 5000 with a notification every 10000 rows, that is,
        // every second batch. Rows repeating `EVTREPRO_pk` make the copy fail.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.EVTREPRO;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.EVTREPRO;",
                DestinationTableName = "belterex.EVTREPRO",
                BatchSize = 5000,
                NotifyAfter = 10000,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Creates GEN, one row per animal, identified by country code and national number.
    /// </summary>
    private void Create_GEN()
    {
        // The primary key is (`CPBovin`, `Bovin`), so each animal has a single record here. Only
        // `TDNaiss`, `CPBovin`, `Bovin`, `Race`, `Sexe` and `CodOrga` are required; all other
        // columns may be NULL.
        EnqueueWithInfo(
@"CREATE TABLE belterex.GEN (
  CTranspl char(1) COLLATE French_CI_AS NULL,
  TDNaiss date NOT NULL,
  CAvort char(1) COLLATE French_CI_AS NULL,
  CondVel char(1) COLLATE French_CI_AS NULL,
  CJume char(1) COLLATE French_CI_AS NULL,
  PoidNais smallint NULL,
  CodRacInit1 char(2) COLLATE French_CI_AS NULL,
  PdsRacInit1 smallint NULL,
  CodRacInit2 char(2) COLLATE French_CI_AS NULL,
  PdsRacInit2 smallint NULL,
  NomMerePor varchar(10) COLLATE French_CI_AS NULL,
  NomMere varchar(10) COLLATE French_CI_AS NULL,
  NomPere varchar(10) COLLATE French_CI_AS NULL,
  CPNumMerePor varchar(2) COLLATE French_CI_AS NULL,
  NumMerePor varchar(12) COLLATE French_CI_AS NULL,
  CPNumMere varchar(2) COLLATE French_CI_AS NULL,
  NumMere varchar(12) COLLATE French_CI_AS NULL,
  CPNumPere varchar(2) COLLATE French_CI_AS NULL,
  NumPere varchar(12) COLLATE French_CI_AS NULL,
  CPBovin char(2) COLLATE French_CI_AS NOT NULL,
  Bovin varchar(12) COLLATE French_CI_AS NOT NULL,
  RacMerePor varchar(2) COLLATE French_CI_AS NULL,
  RgVel smallint NULL,
  Race char(2) COLLATE French_CI_AS NOT NULL,
  Sexe char(1) COLLATE French_CI_AS NOT NULL,
  CPNaisseur varchar(2) COLLATE French_CI_AS NULL,
  Naisseur varchar(12) COLLATE French_CI_AS NULL,
  IndEcbCert varchar(1) COLLATE French_CI_AS NULL,
  CodOrga char(4) COLLATE French_CI_AS NOT NULL,
  CPGPM varchar(2) COLLATE French_CI_AS NULL,
  NumGPM varchar(12) COLLATE French_CI_AS NULL,
  NomGPM varchar(10) COLLATE French_CI_AS NULL,
  IndicateurTypeFiliation char(1) COLLATE French_CI_AS NULL,
  RacPere varchar(2) COLLATE French_CI_AS NULL,
  Nom varchar(10) COLLATE French_CI_AS NULL,
  IndPoidsNais varchar(1) COLLATE French_CI_AS NULL,
  TourPoitrine smallint NULL,
  CONSTRAINT GEN_pk PRIMARY KEY CLUSTERED (CPBovin, Bovin)
    WITH (
      PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF, STATISTICS_NORECOMPUTE = OFF,
      ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON)
)
ON [PRIMARY]"
        );

        // Three non-unique indexes, each on a one-character indicator column, for filtering by
        // filiation type, certification or birth-weight indicator.
        EnqueueCreateIndex("belterex", "GEN", "GEN_idx", "IndicateurTypeFiliation");
        EnqueueCreateIndex("belterex", "GEN", "GEN_idx2", "IndEcbCert");
        EnqueueCreateIndex("belterex", "GEN", "GEN_idx3", "IndPoidsNais");

        EnqueueAddTableDescription("belterex", "GEN", "Table des généalogies des bovins.");
        EnqueueAddColumnDescription("belterex", "GEN", "CTranspl", "Code de transplantation embryonnaire.");
        EnqueueAddColumnDescription("belterex", "GEN", "TDNaiss", "Date de naissance.");
        EnqueueAddColumnDescription("belterex", "GEN", "CAvort", "Code d'avortement.");
        EnqueueAddColumnDescription("belterex", "GEN", "CondVel", "Condition de vêlage.");
        EnqueueAddColumnDescription("belterex", "GEN", "CJume", "Code jumeau.");
        EnqueueAddColumnDescription("belterex", "GEN", "PoidNais", "Poids de naissance.");
        EnqueueAddColumnDescription("belterex", "GEN", "CodRacInit1", "Code race intiale 1.");
        EnqueueAddColumnDescription("belterex", "GEN", "PdsRacInit1", "Poids race initiale 1.");
        EnqueueAddColumnDescription("belterex", "GEN", "CodRacInit2", "Code race intiale 2.");
        EnqueueAddColumnDescription("belterex", "GEN", "PdsRacInit2", "Poids race initiale 2.");
        EnqueueAddColumnDescription("belterex", "GEN", "NomMerePor", "Nom de la mère porteuse.");
        EnqueueAddColumnDescription("belterex", "GEN", "NomMere", "Nom de la mère.");
        EnqueueAddColumnDescription("belterex", "GEN", "NomPere", "Nom du père.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPNumMerePor", "Code pays de la mère porteur.");
        EnqueueAddColumnDescription("belterex", "GEN", "NumMerePor", "Numéro national de la mère porteuse.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPNumMere", "Code pays de la mère génétique.");
        EnqueueAddColumnDescription("belterex", "GEN", "NumMere", "Numéro national de la mère génétique.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPNumPere", "Code pays du père.");
        EnqueueAddColumnDescription("belterex", "GEN", "NumPere", "Numéro national du père.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPBovin", "Code pays du bovin.");
        EnqueueAddColumnDescription("belterex", "GEN", "Bovin", "Numéro national du bovin.");
        EnqueueAddColumnDescription("belterex", "GEN", "RacMerePor", "Race de la mère porteuse.");
        EnqueueAddColumnDescription("belterex", "GEN", "RgVel", "Rang de vêlage.");
        EnqueueAddColumnDescription("belterex", "GEN", "Race", "Race du bovin.");
        EnqueueAddColumnDescription("belterex", "GEN", "Sexe", "Sexe du bovin.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPNaisseur", "Code pays du cheptel de naissance.");
        EnqueueAddColumnDescription("belterex", "GEN", "Naisseur", "Numéro du cheptel de naissance.");
        EnqueueAddColumnDescription("belterex", "GEN", "IndEcbCert", "Indicateur de généalogie certifié.");
        EnqueueAddColumnDescription("belterex", "GEN", "CodOrga", "Code organisme apporteur de la généalogie.");
        EnqueueAddColumnDescription("belterex", "GEN", "CPGPM", "Code pays du grand-père maternel.");
        EnqueueAddColumnDescription("belterex", "GEN", "NumGPM", "Numéro national du grand-père maternel.");
        EnqueueAddColumnDescription("belterex", "GEN", "NomGPM", "Nom du grand-père maternel.");
        EnqueueAddColumnDescription("belterex", "GEN", "IndicateurTypeFiliation", "Indicateur du type de filiation.");
        EnqueueAddColumnDescription("belterex", "GEN", "RacPere", "Race du père.");
        EnqueueAddColumnDescription("belterex", "GEN", "Nom", "Nom du bovin.");
        EnqueueAddColumnDescription("belterex", "GEN", "IndPoidsNais", "Indicateur du poids de naissance.");
        EnqueueAddColumnDescription("belterex", "GEN", "TourPoitrine", "Tour de poitrine.");

        // Lists its columns explicitly, so the parameter order (`@RacPere` before `@RgVel`) need
        // not follow the table order. NULL transplant, abortion and twin codes are stored as '0'.
        // `@IndPoidsNais` '1' becomes 'P' and '0' becomes 'E'; any other value, NULL included, is
        // stored unchanged. An existing animal is skipped, not updated. `Bovin` is stored
        // right-trimmed, and the `=` test ignores trailing spaces, so 'FR12 ' and 'FR12' count as
        // the same animal.
        EnqueueWithInfo(
@"CREATE PROCEDURE belterex.sp_SPTBCH_VS_GEN
       @CTranspl char(1),
       @TDNaiss varchar(10),
       @CAvort char(1),
       @CondVel char(1),
       @CJume char(1),
       @PoidNais smallint,
       @CodRacInit1 char(2),
       @PdsRacInit1 smallint,
       @CodRacInit2 char(2),
       @PdsRacInit2 smallint,
       @NomMerePor varchar(10),
       @NomMere varchar(10),
       @NomPere varchar(10),
       @CPNumMerePor varchar(2),
       @NumMerePor varchar(12),
       @CPNumMere varchar(2),
       @NumMere varchar(12),
       @CPNumPere varchar(2),
       @NumPere varchar(12),
       @CPBovin char(2),
       @Bovin varchar(12),
       @RacMerePor varchar(2),
       @RacPere varchar(2),
       @RgVel smallint,
       @Race char(2),
       @Sexe char(1),
       @CPNaisseur varchar(2),
       @Naisseur varchar(12),
       @IndEcbCert varchar(1),
       @CodOrga char(4),
       @CPGPM varchar(2),
       @NumGPM varchar(12),
       @NomGPM varchar(10),
       @Nom varchar(10),
       @IndPoidsNais varchar(1),
       @TourPoitrine smallint
AS
BEGIN

     IF (@CTranspl is null) SET @CTranspl='0';
     IF (@CAvort is null) SET @CAvort='0';
     IF (@CJume is null) SET @CJume='0';
     IF (@IndPoidsNais='1') SET @IndPoidsNais='P';
     IF (@IndPoidsNais='0') SET @IndPoidsNais='E';

     IF NOT EXISTS(SELECT * FROM belterex.GEN
                   WHERE Bovin=@Bovin
                     AND CPBovin=@CPBovin)
     BEGIN

       INSERT INTO belterex.GEN
           (CTranspl,
            TDNaiss,
            CAvort,
            CondVel,
            CJume,
            PoidNais,
            CodRacInit1,
            PdsRacInit1,
            CodRacInit2,
            PdsRacInit2,
            NomMerePor,
            NomMere,
            NomPere,
            CPNumMerePor,
            NumMerePor,
            CPNumMere,
            NumMere,
            CPNumPere,
            NumPere,
            CPBovin,
            Bovin,
            RacMerePor,
            RacPere,
            RgVel,
            Race,
            Sexe,
            CPNaisseur,
            Naisseur,
            IndEcbCert,
            CodOrga,
            CPGPM,
            NumGPM,
            NomGPM,
            Nom,
            IndPoidsNais,
            TourPoitrine)
       VALUES
           (@CTranspl,
            CONVERT(date, @TDNaiss, 102),
            @CAvort,
            @CondVel,
            @CJume,
            @PoidNais,
            @CodRacInit1,
            @PdsRacInit1,
            @CodRacInit2,
            @PdsRacInit2,
            @NomMerePor,
            @NomMere,
            @NomPere,
            @CPNumMerePor,
            @NumMerePor,
            @CPNumMere,
            @NumMere,
            @CPNumPere,
            @NumPere,
            @CPBovin,
            RTRIM(@Bovin),
            @RacMerePor,
            @RacPere,
            @RgVel,
            @Race,
            @Sexe,
            @CPNaisseur,
            @Naisseur,
            @IndEcbCert,
            @CodOrga,
            @CPGPM,
            @NumGPM,
            @NomGPM,
            @Nom,
            @IndPoidsNais,
            @TourPoitrine);

	END

END"
        );

        // Copies GEN from EdeOld. Source rows that repeat (`CPBovin`, `Bovin`) violate `GEN_pk`
        // and stop the copy.
        EnqueueBulkCopy(
            new SqlServerQueryBulkCopyParams()
            {
                SourceDBId = LordarenDatabases.EdeOld,
                SourceSqlCountCommand = "SELECT COUNT(*) FROM belterex.GEN;",
                SourceSqlReaderCommand = "SELECT * FROM belterex.GEN;",
                DestinationTableName = "belterex.GEN",
                BatchSize = 5000,
                NotifyAfter = 10000,
                TimeOut = 0,
                Options = SqlBulkCopyOptions.Default
            }
        );
    }

    /// <summary>
    /// Besides needing two-part names, SCHEMABINDING blocks dropping ANRG or ANRG2 and blocks
    /// altering any column this view reads while the view exists. A later migration must drop or
    /// change the view first.
    /// </summary>
    private void Create_Views()
    {
        // UNION, not UNION ALL, so a row that appears in both tables with the same six values
        // shows up once. Duplicates inside one table are removed too. NumRefGen takes the wider
        // type of the two sources: NuRefGen is varchar(12) and NuEcha is varchar(20). DtRefGen
        // comes from DatRecDemAn for the ANRG rows and from DatAna for the ANRG2 rows, so it can
        // be NULL only for ANRG rows. SCHEMABINDING requires the two-part names belterex.ANRG and
        // belterex.ANRG2 used here.
        EnqueueWithInfo(
@"CREATE VIEW belterex.V_ANRG
WITH SCHEMABINDING
AS
  SELECT a.CpBovin,
         a.Bovin,
         a.CodLabo AS Laboratoire,
         a.DatRecDemAn AS DtRefGen,
         a.TypRefG AS TypeRefGen,
         a.NuRefGen AS NumRefGen
  FROM belterex.ANRG a
UNION
  SELECT a2.CpBovin,
  	     a2.Bovin,
         a2.LaEcha AS Laboratoire,
         a2.DatAna AS DtRefGen,
         a2.TypAna AS TypeRefGen,
         a2.NuEcha AS NumRefGen
  FROM belterex.ANRG2 a2;"
        );
    }

}
