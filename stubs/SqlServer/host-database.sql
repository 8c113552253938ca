-- Stands in for the host application's database (see README): the host tables the program and its
-- libraries read and write, the host's alias types, and the host routines they call, each written
-- plainly in T-SQL from its name and its callers. It holds no data rows.

CREATE TYPE dbo.Initialer FROM varchar(10) NULL
GO
CREATE TYPE dbo.Nummerator FROM int NULL
GO
CREATE TYPE dbo.ForrStatId FROM int NULL
GO
CREATE TYPE dbo.KodeId FROM int NULL
GO
CREATE TYPE dbo.Tekst FROM varchar(100) NULL
GO
CREATE TYPE dbo.RTF FROM varchar(max) NULL
GO
CREATE TYPE dbo.Arkiv FROM varbinary(max) NULL
GO

CREATE TABLE dbo.Kode (
    KodeId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    KodeTabel varchar(30) NOT NULL,
    KodeTabelGruppe int NULL,
    KodeTekst varchar(100) NULL,
    TagTekst varchar(100) NULL,
    KodeDefault bit NULL
)
GO
CREATE TABLE dbo.KodeKrydsRef (
    KodeIdFra int NOT NULL,
    KodeIdTil int NOT NULL
)
GO
CREATE TABLE dbo.Selskab (
    SelskabNr int NOT NULL PRIMARY KEY,
    SelskabNavn varchar(50) NULL
)
GO
CREATE TABLE dbo.Ejendom (
    EjendomID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SelskabNr int NOT NULL,
    EjendomNr int NOT NULL,
    EjendomNavn varchar(50) NOT NULL,
    DageKonvention int NULL,
    OpkrMetode int NULL,
    AdmStartDato datetime NULL,
    AdmStopDato datetime NULL,
    Lobedage int NULL
)
GO
CREATE TABLE dbo.Lejemaal (
    LejemaalID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SelskabNr int NOT NULL,
    EjendomNr int NOT NULL,
    LejemaalNr int NOT NULL,
    Adresse1 varchar(50) NULL,
    Adresse2 varchar(50) NULL,
    BoligType int NULL,
    DageKonvention int NULL,
    LejemaalStart datetime NULL,
    LejemaalSlut datetime NULL,
    Momspligtig char(1) NULL,
    VarslingsGruppe int NULL
)
GO
CREATE TABLE dbo.Lejer (
    LejerID int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SelskabNr int NOT NULL,
    EjendomNr int NOT NULL,
    LejemaalNr int NOT NULL,
    LejerNr int NOT NULL,
    IndflytDato datetime NULL,
    FraflytFrigorDato datetime NULL,
    FraflytFrigorDatoNy datetime NULL,
    DageKonvention int NULL,
    OpkrStdAntalTerminer int NULL,
    OpkrStdStartDato datetime NULL,
    OpkrForsteDato datetime NULL,
    OpkrStdStartMd int NULL,
    OpkrMetode int NULL,
    IndflytOpkrEngangDato datetime NULL,
    LejerStatus int NULL,
    OpkrMomsJN char(1) NULL,
    Lobedage int NULL,
    FraflytOpsagtDato datetime NULL,
    FraflytFrigorAarsag int NULL,
    FraflytOpsigAarsag int NULL,
    FraflytOpsigVarsel int NULL,
    FraflytIstandPeriode int NULL,
    Brev1AfsendtDato datetime NULL,
    Brev2AfsendtDato datetime NULL,
    Brev3AfsendtDato datetime NULL,
    Brev4AfsendtDato datetime NULL,
    Brev5AfsendtDato datetime NULL,
    Brev6AfsendtDato datetime NULL,
    Brev7AfsendtDato datetime NULL,
    Brev8AfsendtDato datetime NULL,
    Brev9AfsendtDato datetime NULL,
    Brev10AfsendtDato datetime NULL,
    Brev11AfsendtDato datetime NULL,
    Brev12AfsendtDato datetime NULL,
    Brev13AfsendtDato datetime NULL,
    Brev14AfsendtDato datetime NULL,
    Brev15AfsendtDato datetime NULL,
    Brev16AfsendtDato datetime NULL,
    Brev17AfsendtDato datetime NULL,
    Brev18AfsendtDato datetime NULL,
    Brev19AfsendtDato datetime NULL,
    Brev20AfsendtDato datetime NULL,
    FraflytBrev1AfsendtDato datetime NULL,
    FraflytBrev2AfsendtDato datetime NULL,
    FraflytBrev3AfsendtDato datetime NULL,
    FraflytBrev4AfsendtDato datetime NULL,
    FraflytBrev5AfsendtDato datetime NULL,
    FraflytBrev6AfsendtDato datetime NULL,
    FraflytBrev7AfsendtDato datetime NULL,
    FraflytBrev8AfsendtDato datetime NULL
)
GO
CREATE TABLE dbo.OpkrType (
    OpkrTypeNr varchar(10) NOT NULL PRIMARY KEY,
    OpkrTypeNavn varchar(50) NULL,
    OpkrGruppe int NULL,
    MomsNr int NULL,
    MomsNrIndgaaende int NULL,
    MedtagOpkrTypeILejeberegningJN char(1) NULL
)
GO
CREATE TABLE dbo.OpkrDef (
    OpkrDefId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RealiseretJN char(1) NULL,
    ParGenberegnFormel varchar(max) NULL
)
GO
CREATE TABLE dbo.Opkrlin (
    OpkrLinId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    OpkrDefId int NULL,
    OpkrTypeNr varchar(10) NOT NULL,
    OpkrTekst varchar(50) NULL,
    SelskabNr int NOT NULL,
    EjendomNr int NULL,
    LejemaalNr int NULL,
    LejerNr int NULL,
    BogforingsNiveau int NULL,
    TilknytNiveau int NULL,
    DefinitionsNiveau int NULL,
    StartDato datetime NULL,
    SlutDato datetime NULL,
    IndflyttetEfterDato datetime NULL,
    Belob money NULL,
    MaanederPrBelob int NULL,
    TerminerPrAar int NULL,
    EngangsOpkrJN char(1) NULL,
    RealiseretJN char(1) NULL
)
GO
CREATE TABLE dbo.BoligPos (
    BoligPosId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TabelNavn varchar(20) NULL,
    RecordId int NULL,
    SelskabNr int NULL,
    EjendomNr int NULL,
    LejemaalNr int NULL,
    LejerNr int NULL,
    OpkrTypeNr varchar(10) NULL,
    OpkrLinId int NULL,
    BogforingsDato datetime NULL,
    PeriodeFraDato datetime NULL,
    PeriodeTilDato datetime NULL,
    ForfaldsDato datetime NULL,
    Belob money NULL,
    Enhed int NULL,
    OpkraevesJN char(1) NULL,
    EngangsOpkrJN char(1) NULL,
    BeregnetMomsJN char(1) NULL,
    AnnulleretJN char(1) NULL
)
GO
CREATE TABLE dbo.OpkrTypeGruppe (
    OpkrTypeNr varchar(10) NOT NULL,
    OpkrTypeGruppe int NULL,
    SelskabNr int NULL,
    EjendomNr int NULL,
    LejemaalNr int NULL,
    LejerNr int NULL,
    VarslingsType int NULL,
    MedtagJN char(1) NULL,
    Niveau int NULL
)
GO
CREATE TABLE dbo.OpkrAutoReg (
    OpkrAutoRegId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SelskabNr int NULL,
    EjendomNr int NULL,
    LejemaalNr int NULL,
    LejerNr int NULL,
    GenberegnNaesteDato datetime NULL
)
GO
CREATE TABLE dbo.OpkrAutoRegOpkrType (
    OpkrAutoRegId int NOT NULL,
    OpkrTypeNr varchar(10) NOT NULL
)
GO
CREATE TABLE dbo.Laan (
    LaanId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    RecordId int NULL,
    LaanType int NULL,
    OpkrTypeAfdrag varchar(10) NULL,
    OpkrTypeYdelse varchar(10) NULL,
    Restgaeld money NULL,
    RestLobetid int NULL,
    StopDato datetime NULL
)
GO
CREATE TABLE dbo.LaanTermin (
    LaanId int NOT NULL,
    TerminsDato datetime NULL,
    PeriodeFra datetime NULL,
    PeriodeTil datetime NULL,
    Ydelse money NULL
)
GO
CREATE TABLE dbo.Adresse (
    AdresseId int NOT NULL PRIMARY KEY,
    AdresseIdent int NOT NULL,
    FraDato datetime NULL,
    TilDato datetime NULL,
    SogeNavn varchar(40) NULL,
    Titel varchar(40) NULL,
    Navn1 varchar(40) NULL,
    Navn2 varchar(40) NULL,
    Adresse1 varchar(40) NULL,
    Adresse2 varchar(40) NULL,
    PostNr varchar(20) NULL,
    TelefonPrivat varchar(20) NULL,
    TelefonArbejde varchar(20) NULL,
    TelefaxPrivat varchar(20) NULL,
    TelefaxArbejde varchar(20) NULL,
    TelefonMobil varchar(20) NULL,
    TelefonDirekte varchar(20) NULL,
    TelefonInternHemmelig varchar(20) NULL,
    Email varchar(255) NULL,
    Fodselsdato datetime NULL,
    CPRnrSEnr varchar(11) NULL,
    FirmaJN char(1) NULL,
    Traeffetid varchar(250) NULL,
    BeskyttetJN char(1) NULL,
    Hjemmeside varchar(250) NULL,
    Nationalitet int NULL,
    UddannelsesNr int NULL,
    AdresseType int NULL,
    KontaktNavn1 varchar(40) NULL,
    KontaktNavn2 varchar(40) NULL,
    MasterAdresseIdent int NULL,
    KontaktFraDato datetime NULL,
    KontaktTilDato datetime NULL,
    EmailKorrespondanceJN char(1) NULL,
    NemKontoUdbetalingJN char(1) NULL,
    NemKontoStartDato datetime NULL,
    NemKontoGodkendtAfModtagerJN char(1) NULL,
    NemKontoGodkendtDato datetime NULL,
    NemKontoBemaerkninger varchar(max) NULL,
    PiRegNrAdr varchar(5) NULL,
    PiKontoNrAdr varchar(15) NULL,
    PaamindelseViaSMSJN char(1) NULL,
    KontaktFirmaSEnr varchar(11) NULL,
    CprNrValideret int NULL,
    AdresseAnonymiseretJN char(1) NULL
)
GO
CREATE TABLE dbo.AdrFunk (
    AdrFunkId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    TabelNavn varchar(20) NOT NULL,
    RecordId int NOT NULL,
    AdresseIdent int NOT NULL,
    Funktion int NULL,
    FraDato datetime NULL,
    TilDato datetime NULL
)
GO
CREATE TABLE dbo.Bruger (
    BrugerId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BrugerInit varchar(10) NOT NULL,
    BrugerNavn varchar(50) NULL,
    FratraadtDato datetime NULL
)
GO
CREATE TABLE dbo.OpsaetningProperty (
    PropertyNavn varchar(50) NOT NULL PRIMARY KEY,
    PropertyValue varchar(255) NULL
)
GO
CREATE TABLE dbo.Security (
    SecurityId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name varchar(100) NOT NULL,
    Type int NOT NULL,
    Changed datetime NULL
)
GO
CREATE TABLE dbo.SecurityRel (
    ID1 int NOT NULL,
    ID2 int NOT NULL,
    Rights varchar(100) NULL
)
GO
CREATE TABLE dbo.FinSelskab (
    FinSelskabId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FinSelskabNr int NOT NULL,
    FinSelskabNavn varchar(50) NULL,
    FinKtoPlanStdId int NULL,
    MellemregningArtFra varchar(20) NULL,
    MellemregningArtTil varchar(20) NULL,
    MellemregningFinSelskabNr int NULL,
    FinSumSelskabNJ char(1) NULL
)
GO
CREATE TABLE dbo.ForrDef (
    ForrDefID dbo.Nummerator NOT NULL PRIMARY KEY,
    Navn dbo.Tekst NULL,
    ForretningsGang dbo.KodeId NULL,
    BeskrivelseStartRTF dbo.RTF NULL,
    BeskrivelseSlutRTF dbo.RTF NULL,
    ForrDefArkiv dbo.Arkiv NULL,
    ForrDefXml xml NULL
)
GO
CREATE TABLE dbo.ForrStat (
    ForrStatID dbo.ForrStatId NOT NULL PRIMARY KEY,
    ForrDefId int NULL,
    ForretningsGang dbo.KodeId NULL,
    Navn dbo.Tekst NULL,
    TabelNavn varchar(20) NULL,
    RecordId int NULL,
    AktFaseNr int NULL,
    BrugerOprettet dbo.Initialer NULL,
    DatoOprettet datetime NULL,
    BrugerRettet dbo.Initialer NULL,
    DatoRettet datetime NULL,
    ForrStatArkiv dbo.Arkiv NULL,
    ForrDefArkiv dbo.Arkiv NULL
)
GO
CREATE TABLE dbo.FaellesOpdateringLeases (
    FaellesOpdateringLeasesId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Sel int NOT NULL,
    Afd int NOT NULL,
    Lejemaal int NOT NULL,
    Indflyt datetime NULL
)
GO
CREATE TABLE dbo.Note (
    NoteId int NOT NULL PRIMARY KEY,
    TabelNavn varchar(20) NULL,
    RecordId int NULL,
    Dato datetime NULL,
    BrugerInit dbo.Initialer NULL,
    NoteType int NULL,
    NoteRTF varbinary(max) NULL,
    NoteFoersteLinie varchar(255) NULL,
    OLEObjectJN char(1) NULL,
    Skrivebeskyttet char(1) NULL,
    ScanId int NULL,
    Bemaerkning varchar(255) NULL,
    Filnavn varchar(255) NULL,
    Type int NULL,
    MIMEType varchar(100) NULL,
    FilExt varchar(20) NULL,
    AttachmentJN char(1) NULL,
    Henvisning varchar(255) NULL,
    ExternReferenceID int NULL,
    OprettetDato datetime NULL,
    OprettetAf dbo.Initialer NULL,
    RettetDato datetime NULL,
    RettetAf dbo.Initialer NULL
)
GO
CREATE TABLE dbo.FinKtoPlanArter (
    FinKtoPlanArterId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Art varchar(20) NULL,
    Kontotype int NULL
)
GO
CREATE TABLE dbo.FinPos (
    FinPosId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    FinSelskabNr int NOT NULL,
    FinKtoPlanArterId int NOT NULL,
    Art varchar(20) NULL,
    BogforingsDato datetime NULL,
    Belob money NULL
)
GO
CREATE TABLE dbo.FinRegnskabsAar (
    FinSelskabNr int NOT NULL,
    DatoFra datetime NOT NULL,
    DatoTil datetime NULL
)
GO
-- The last number handed out per kind of id (sp_GetNextId).
CREATE TABLE dbo.NextId (
    Navn varchar(40) NOT NULL PRIMARY KEY,
    SidsteId int NOT NULL
)
GO
CREATE TABLE dbo.sysparam (
    ParamNr int NOT NULL PRIMARY KEY,
    Paramdata image NULL
)
GO

-- The host's working date ("today" without a time).
CREATE FUNCTION dbo.fn_Dato()
RETURNS datetime
AS
BEGIN
    RETURN CAST(CAST(GETDATE() AS date) AS datetime)
END
GO

-- Splits a list such as 'A;B;C' at the separator into rows of the column "string".
CREATE FUNCTION dbo.StrListToTable(@List varchar(max), @Separator varchar(10))
RETURNS @Result TABLE (string varchar(max))
AS
BEGIN
    DECLARE @Pos int
    DECLARE @Item varchar(max)
    SET @List = COALESCE(@List, '')
    WHILE LEN(@List) > 0
    BEGIN
        SET @Pos = CHARINDEX(@Separator, @List)
        IF @Pos = 0
        BEGIN
            SET @Item = @List
            SET @List = ''
        END
        ELSE
        BEGIN
            SET @Item = SUBSTRING(@List, 1, @Pos - 1)
            SET @List = SUBSTRING(@List, @Pos + LEN(@Separator), LEN(@List))
        END
        SET @Item = LTRIM(RTRIM(@Item))
        IF @Item <> ''
            INSERT INTO @Result (string) VALUES (@Item)
    END
    RETURN
END
GO

-- Adds a column to a table unless the table has it already.
CREATE PROCEDURE dbo.sp_opretfelt
    @Tabel varchar(128),
    @Felt varchar(128),
    @Type varchar(128),
    @Null varchar(20) = 'NULL'
AS
BEGIN
    DECLARE @Sql nvarchar(max) = 'ALTER TABLE ' + @Tabel + ' ADD ' + @Felt + ' ' + @Type + ' ' + COALESCE(@Null, 'NULL')
    IF NOT EXISTS (SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @Tabel AND COLUMN_NAME = @Felt)
        EXEC (@Sql)
END
GO

-- Creates an index (unique when @Type is 'unique') on up to eight columns unless it exists.
CREATE PROCEDURE dbo.sp_opretindex
    @Tabel varchar(128),
    @Index varchar(128),
    @Type varchar(20) = NULL,
    @Option varchar(128) = NULL,
    @Felt1 varchar(128),
    @Felt2 varchar(128) = NULL,
    @Felt3 varchar(128) = NULL,
    @Felt4 varchar(128) = NULL,
    @Felt5 varchar(128) = NULL,
    @Felt6 varchar(128) = NULL,
    @Felt7 varchar(128) = NULL,
    @Felt8 varchar(128) = NULL
AS
BEGIN
    IF EXISTS (SELECT * FROM sys.indexes WHERE name = @Index)
        RETURN
    DECLARE @Felter varchar(max) = @Felt1
        + COALESCE(', ' + @Felt2, '') + COALESCE(', ' + @Felt3, '') + COALESCE(', ' + @Felt4, '')
        + COALESCE(', ' + @Felt5, '') + COALESCE(', ' + @Felt6, '') + COALESCE(', ' + @Felt7, '')
        + COALESCE(', ' + @Felt8, '')
    DECLARE @Sql nvarchar(max) = 'CREATE ' + CASE WHEN @Type = 'unique' THEN 'UNIQUE ' ELSE '' END
        + 'INDEX ' + @Index + ' ON ' + @Tabel + ' (' + @Felter + ')'
    EXEC (@Sql)
END
GO

-- The ordinary (recurring) charge per term for a tenant on a date: the yearly amount of the tenant's
-- billing lines in force (booked at tenant level, 14, of charge types counted in the rent calculation,
-- as the program's own copy DSBolig_LejerOrdinaerPrDato and the procedures' line checks have it), for
-- one charge type (or all) and charge type group (or all), over the terms a year.
CREATE FUNCTION dbo.Bolig_LejerOrdinaerPrDato(
    @SelskabNr int,
    @EjendomNr int,
    @LejemaalNr int,
    @LejerNr int,
    @Dato datetime,
    @TermPrAar int,
    @OpkrTypeNr varchar(10),
    @OpkrTypeGruppe int)
RETURNS decimal(18,2)
AS
BEGIN
    DECLARE @Res decimal(18,2)
    SELECT @Res = SUM(OL.Belob * 12 / COALESCE(OL.MaanederPrBelob, 1))
    FROM Opkrlin OL
    JOIN OpkrType OT ON OT.OpkrTypeNr = OL.OpkrTypeNr
    WHERE OL.SelskabNr = @SelskabNr
      AND OL.EjendomNr = @EjendomNr
      AND OL.LejemaalNr = @LejemaalNr
      AND COALESCE(OL.LejerNr, @LejerNr) = @LejerNr
      AND OL.StartDato <= @Dato
      AND COALESCE(OL.SlutDato, @Dato) >= @Dato
      AND OL.BogforingsNiveau = 14
      AND OL.EngangsOpkrJN = 'N'
      AND OT.MedtagOpkrTypeILejeberegningJN = 'J'
      AND (@OpkrTypeNr IS NULL OR OL.OpkrTypeNr = @OpkrTypeNr)
      AND (@OpkrTypeGruppe IS NULL OR EXISTS (SELECT * FROM OpkrTypeGruppe G
                                              WHERE G.OpkrTypeNr = OL.OpkrTypeNr AND G.OpkrTypeGruppe = @OpkrTypeGruppe))
    RETURN ROUND(COALESCE(@Res, 0) / COALESCE(NULLIF(@TermPrAar, 0), 12), 2)
END
GO

-- The name (Navn1) of the address that has a function (a FUNKTION code) for a record on a date.
CREATE FUNCTION dbo.Adresse_NavnEfterFunktion(
    @TabelNavn varchar(20),
    @RecordId int,
    @Funktion int,
    @Dato datetime)
RETURNS varchar(50)
AS
BEGIN
    RETURN (SELECT TOP 1 A.Navn1
            FROM AdrFunk F
            JOIN Adresse A ON A.AdresseIdent = F.AdresseIdent
            WHERE F.TabelNavn = @TabelNavn
              AND F.RecordId = @RecordId
              AND F.Funktion = @Funktion
              AND COALESCE(F.FraDato, @Dato) <= @Dato
              AND COALESCE(F.TilDato, @Dato) >= @Dato
              AND COALESCE(A.FraDato, @Dato) <= @Dato
              AND COALESCE(A.TilDato, @Dato) >= @Dato
            ORDER BY F.FraDato DESC)
END
GO

-- Hands out @Antal consecutive ids of a kind; @Id is the first of them.
CREATE PROCEDURE dbo.sp_GetNextId
    @Navn varchar(40),
    @Antal int = 1,
    @Id int OUTPUT
AS
BEGIN
    IF NOT EXISTS (SELECT * FROM NextId WHERE Navn = @Navn)
        INSERT INTO NextId (Navn, SidsteId) VALUES (@Navn, 0)
    SELECT @Id = SidsteId + 1 FROM NextId WHERE Navn = @Navn
    UPDATE NextId SET SidsteId = SidsteId + @Antal WHERE Navn = @Navn
    RETURN 0
END
GO

-- The current (latest) workflow definition of a workflow (FORRETNINGSGANG code) for a record.
CREATE PROCEDURE dbo.sp_AktForrDef
    @ForretningsGang int,
    @TabelNavn varchar(20),
    @RecordId int
AS
BEGIN
    SELECT TOP 1 * FROM ForrDef WHERE ForretningsGang = @ForretningsGang ORDER BY ForrDefID DESC
END
GO
