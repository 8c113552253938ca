/*
 * Tests workflow definitions and guides whose contents are stored as binary archives. The archives
 * are built with the `HostData` helpers (`Archive`, `Settings`, `Component`, `Item`) and read back
 * through `DelphiStreamUtil.ReadArchive`. Definitions are written and copied with `BrReader`, then
 * read with `ForretningsgangDefinition`. Guides are created, copied and updated through
 * `ForrStat`, or started by the move-in and move-out guide classes, which also update the tenant
 * rows. Each test builds and disposes its own host and, where it needs them, seeds the leases,
 * tenants, definitions and guides from `Setup`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using KonvBririZaToolbox.BrReader;
using KonvBririZaToolbox.Db;
using KonvBririZaToolbox.Forretningsgang;
using KonvBririZaToolbox.ForretningsgangStatus;
using KonvBririZaToolbox.Note;
using Tests.Support;
using Xunit;
using static Toolbox.Tests.HostData;

namespace Toolbox.Tests
{
    /// <summary>Workflow definitions (ForrDef) and the guides made from them (ForrStat).</summary>
    public class WorkflowTests
    {
        /// <summary>
        /// Used as the move-in date for lease 2-1-1, as the note's dates, and as the
        /// `BogforFraflytterDato` a started move-in guide must carry. It matches the `Indflyt` date
        /// that `Setup` seeds for lease 1-1-1.
        /// </summary>
        private static readonly DateTime MoveIn = new DateTime(2024, 3, 15);

        /// <summary>
        /// Lease 1-1-1 with its former tenant 2 (id 40), who has a move-in guide (500) on the move-in
        /// definition 100, and the vacancy tenant 3 (id 41); lease 2-1-1 with its resident 2 (id 50)
        /// and, on lease 2-1-2, a move-out guide (600) on the move-out definition 200.
        /// </summary>
        private static void Setup(SqlServerHost sql)
        {
            // Definition settings are `Key=Value` text lines. The started guide reads them back
            // with J and N flags as booleans. `Brev1BrevNr` and `Brev2BrevNr` appear there as
            // `Brev1Nr` 3 and `Brev2Nr` 4.
            var moveInDefinition = Archive(Settings("Indstillinger", "Brev1BrevNr=3\r\nBrev2BrevNr=4\r\nIndflytAntalTerminer=4\r\nOpkrStdStartMd=10\r\n" +
                "IndflytOpkrMetode=2\r\nIndflytLobedage=20\r\nRykForfaldTilLejerLobedage=J\r\nHovedlejerOpkrEngangsposter=N\r\nDigitalSignaturBenyttes=J\r\n" +
                "OpkrForsteTermin=J\r\nOpkrForsteTerminSeparat=N\r\nBogforFraflytter=J\r\nAdresseFunktionAfsnit3=2\r\n"));
            // Guide 500 deliberately holds stale values: a former tenant's name, letter 9, address
            // id 77, signature off, an old bookkeeping date, a finished phase with its user, and
            // note text. The start test can then show that each is replaced from the definition or
            // the input.
            var moveInGuide = Archive(
                Component("LejerL", "TLejerL", Item("IndflytJur1Navn1", Brconsts.BrTypeString8Encoding, "Tidligere Lejer"), Item("Brev1Nr", Brconsts.BrTypeInteger, 9),
                    Item("LejerAdresseID", Brconsts.BrTypeInteger, 77), Item("DigitalSignaturBenyttes", Brconsts.BrTypeBooleanFalse, false),
                    Item("BogforFraflytterDato", Brconsts.BrTypeDateTime, new DateTime(2019, 5, 1))),
                Component("Fase1", "TGuideFase", Item("Done", Brconsts.BrTypeBooleanTrue, true), Item("DoneUserInit", Brconsts.BrTypeString8, "XYZ")),
                Settings("Noter", "Tekst=gammel\r\nStatusSLVersion=2\r\n"));
            // The move-out definition's `Brev1BrevNr` 5 and `FraflytOpgBrevNr` 8 come back in a
            // started move-out guide as `Brev1Nr` and `BrevOpsigelseNr`.
            var moveOutDefinition = Archive(Settings("Indstillinger", "Brev1BrevNr=5\r\nFraflytOpgBrevNr=8\r\n"));
            // Guide 600 carries a `GemData` item and a true `FraflytAdresseOpdateret` flag. A
            // started move-out guide must drop the first and reset the second.
            var moveOutGuide = Archive(
                Component("LejerL", "TLejerL", Item("FraflytJur1Navn1", Brconsts.BrTypeString8, "Tidligere"), Item("GemData", Brconsts.BrTypeString8, "x"),
                    Item("Brev1Nr", Brconsts.BrTypeInteger, 1), Item("FraflytAdresseOpdateret", Brconsts.BrTypeBooleanTrue, true)),
                Component("Fase1", "TGuideFase", Item("Done", Brconsts.BrTypeBooleanTrue, true), Item("DoneUserInit", Brconsts.BrTypeString8, "XYZ")));
            // The four archives bind by position to @p0–@p3, so their order here must match the
            // two definition parameters followed by the two guide parameters. Lease 1-1-1 is
            // VAT-liable with tenants 2 and 3, and lease 2-1-1 has resident 2 (id 50). The
            // `FaellesOpdateringLeases` row supplies the move-in date that a tenant created for
            // lease 1-1-1 gets.
            sql.Run(Codes + @"
INSERT INTO Lejemaal (SelskabNr, EjendomNr, LejemaalNr, Momspligtig) VALUES (1, 1, 1, 'J'), (2, 1, 1, 'N'), (2, 1, 2, 'N')
SET IDENTITY_INSERT Lejer ON
INSERT INTO Lejer (LejerID, SelskabNr, EjendomNr, LejemaalNr, LejerNr, LejerStatus) VALUES
 (40, 1, 1, 1, 2, 3), (41, 1, 1, 1, 3, 1), (50, 2, 1, 1, 2, 2), (51, 2, 1, 2, 2, 3)
SET IDENTITY_INSERT Lejer OFF
INSERT INTO ForrDef (ForrDefID, Navn, ForretningsGang, ForrDefArkiv) VALUES (100, 'Indflytning', 235, @p0), (200, 'Fraflytning', 236, @p1)
INSERT INTO ForrStat (ForrStatID, ForrDefId, ForretningsGang, TabelNavn, RecordId, ForrStatArkiv) VALUES
 (500, 100, 235, 'LEJER', 40, @p2), (600, 200, 236, 'LEJER', 51, @p3)
INSERT INTO FaellesOpdateringLeases (Sel, Afd, Lejemaal, Indflyt) VALUES (1, 1, 1, '2024-03-15')", moveInDefinition, moveOutDefinition, moveInGuide, moveOutGuide);
        }

        /// <summary>
        /// Loads a guide's stored bytes by `ForrStatID` and parses them into a `BrData` list of
        /// components.
        /// </summary>
        private static BrData Guide(ForrStat forrStat, int id)
        {
            return DelphiStreamUtil.ReadArchive(new MemoryStream(forrStat.LoadArchiveById(id)));
        }

        /// <summary>
        /// Maps one component's property names to values. `First` throws when no component has the
        /// id, and `ToDictionary` throws if a property name repeats.
        /// </summary>
        private static Dictionary<string, object> Values(BrData guide, string id)
        {
            return guide.First(m => m.Id == id).ForrStatDataList.ToDictionary(d => d.PropName, d => d.PropValue);
        }

        /// <summary>
        /// Keys a component by its own `Id`, the shape that `CopyToDatabase` takes for board
        /// entries.
        /// </summary>
        private static KeyValuePair<string, TuObjektMappe> Pair(TuObjektMappe mappe) => new KeyValuePair<string, TuObjektMappe>(mappe.Id, mappe);

        [Fact]
        public void DefinitionsAreWrittenCopiedAndLoaded()
        {
            using (var sql = new SqlServerHost())
            {
                var db = new BririZaDatabase(sql.DbId);
                var reader = new BrReader(db.Server, db.Database, db.UserName, db.Password);
                // One board holds a settings component and a phase component with `Done` false.
                // The same board is also the only entry in `boards`.
                var board = new List<KeyValuePair<string, TuObjektMappe>>
                    { Pair(Settings("Indstillinger", "-")), Pair(Component("Fase1", "TGuideFase", Item("Done", Brconsts.BrTypeBooleanFalse, false))) };
                var boards = new List<List<KeyValuePair<string, TuObjektMappe>>> { board };
                const string settings = "Brev1BrevNr=3\r\nDigitalSignaturBenyttes=J\r\nEmne=Ny lejer\r\n";

                // Calling `CopyToDatabase` twice with id 300 first inserts the definition and then
                // updates it, and the returned message tells the two cases apart.
                Assert.Equal("Forretningsgang nu oprettet.", reader.CopyToDatabase(settings, board, boards, 300, "235", "Indflytning"));
                Assert.Equal("Databasen er nu opdateret.", reader.CopyToDatabase(settings, board, boards, 300, "235", "Indflytning"));
                Assert.Equal("Indflytning", sql.Scalar("select Navn from ForrDef where ForrDefID = 300 and ForretningsGang = 235"));
                var loaded = reader.LoadById(300);
                // The settings text comes back unchanged as the first component of the single
                // loaded board, and the phase keeps its class name.
                Assert.Equal(settings, loaded.Single()[0].Data);
                Assert.Equal("TGuideFase", loaded[0][1].ForrStatDataList.ClassName);

                // `ChangeValue` edits keys inside the settings text. `Save` writes the edited
                // board back to 300, and `CreateCopy` of a fresh reload writes it as 301 under
                // process 236 with a new name.
                loaded[0].ChangeValue("Brev1BrevNr", "5");
                loaded[0].ChangeValue("Emne", "Velkommen");
                reader.Save(loaded, 300);
                reader.CreateCopy(reader.LoadById(300), 301, "236", "Kopi");

                Assert.Equal("Kopi", sql.Scalar("select Navn from ForrDef where ForrDefID = 301 and ForretningsGang = 236"));
                // The copy read through `ForretningsgangDefinition` shows both edits. The stored
                // "J" flag comes back as "true", and the phase's single item keeps `Done` false.
                var definition = new ForretningsgangDefinition(sql.ConnectionString);
                definition.LoadById(301);
                Assert.Equal("5", definition.DefinitionData[0].GetValue("Brev1BrevNr", "0"));
                Assert.Equal("Velkommen", definition.DefinitionData[0].GetValue("Emne", ""));
                Assert.Equal("true", definition.DefinitionData[0].GetValue("DigitalSignaturBenyttes", "N"));
                Assert.Equal(false, definition.DefinitionData[0][1].ForrStatDataList.Single().PropValue);
            }
        }

        [Fact]
        public void GuidesAreCreatedCopiedAndUpdated()
        {
            using (var sql = new SqlServerHost())
            {
                Setup(sql);
                var forrStat = new ForrStat(sql.ConnectionString);

                // Returns the new `ForrStatID`. For lease 1-1-1, whose highest tenant number is 3,
                // the new tenant row gets `LejerNr` 4 and status 2. `OpkrMomsJN` J follows the
                // lease's `Momspligtig` J, and `IndflytDato` comes from `FaellesOpdateringLeases`.
                // The guide row links definition 100, process 235 and the creating user.
                var guide = forrStat.CreateIndflytGuide(1, "ABC");

                Assert.Equal("4 2 J 15-03-2024", sql.Scalar("select concat(LejerNr, ' ', LejerStatus, ' ', OpkrMomsJN, ' ', convert(varchar, IndflytDato, 105)) from Lejer " +
                    "where LejerID = (select RecordId from ForrStat where ForrStatID = @p0 and ForrDefId = 100 and ForretningsGang = 235 and BrugerOprettet = 'ABC')", guide));
                // The new guide's archive is a byte-for-byte copy of guide 500's archive.
                Assert.Equal(forrStat.LoadArchiveById(500), forrStat.LoadArchiveById(guide));

                // The copy records the editing user in `BrugerRettet` and stores the `RecordId`
                // value asserted below.
                var copy = forrStat.CreateGuideCopy(1, "DEF", guide, true);

                Assert.Equal(-42, sql.Scalar("select RecordId from ForrStat where ForrStatID = @p0 and ForrDefId = 100 and ForretningsGang = 235 and BrugerRettet = 'DEF'", copy));
                var archive = Guide(forrStat, copy);
                var lejer = archive.First(m => m.Id == "LejerL");
                // `ObjektStream` is rebuilt from the edited item list, so that `UpdateGuide`
                // stores the change.
                lejer.ForrStatDataList[0].PropValue = "Ny Lejer";
                lejer.ObjektStream = lejer.CreateStreamData();
                forrStat.UpdateGuide(copy, archive);
                Assert.Equal("Ny Lejer", Values(Guide(forrStat, copy), "LejerL")["IndflytJur1Navn1"]);
                // The source guide still holds the old name, so editing the copy did not alter its
                // source's archive.
                Assert.Equal("Tidligere Lejer", Values(Guide(forrStat, guide), "LejerL")["IndflytJur1Navn1"]);
            }
        }

        [Fact]
        public void MissingArchiveAndAuthorsAreWrittenAsNull()
        {
            using (var sql = new SqlServerHost())
            {
                Setup(sql);
                // Lease 2-1-1 has no move-in guide to copy.
                sql.Scalar("INSERT INTO FaellesOpdateringLeases (Sel, Afd, Lejemaal, Indflyt) VALUES (@p0, @p1, @p2, @p3)", 2, 1, 1, MoveIn);

                // No move-in guide exists on definition 100 for lease 2-1-1, so the new guide's
                // archive column must be NULL, not empty bytes.
                var guide = new ForrStat(sql.ConnectionString).CreateIndflytGuide(2, "ABC");
                // The note has no author fields set, and the import must write `OprettetAf` and
                // `RettetAf` as NULL.
                new NoteImport(sql.ConnectionString, new Note { NoteId = 18, TabelNavn = "LEJER", RecordId = 50, Dato = MoveIn, NoteRTF = new byte[] { 1 }, OprettetDato = MoveIn, RettetDato = MoveIn }).Import();

                Assert.Equal(1, sql.Scalar("select count(*) from ForrStat where ForrStatID = @p0 and ForrStatArkiv is null", guide));
                Assert.Equal(1, sql.Scalar("select count(*) from Note where NoteId = @p0 and OprettetAf is null and RettetAf is null", 18));
            }
        }

        [Fact]
        public void MoveInGuideStartsForTheNewTenant()
        {
            using (var sql = new DriftHost())
            {
                Setup(sql);
                var db = new BririZaDatabase(sql.DbId);
                var guide = new IndflytningsGuideClass(db.Server, db.Database, db.UserName, db.Password, false);

                // The new tenant's name, address, contact details and CPR number, the acting user
                // and the bookkeeping date all travel in one `Indflytningsdata`.
                var result = guide.StartGuide(new Indflytningsdata
                {
                    SelskabNr = 1, EjendomNr = 1, LejemaalNr = 1, IndflytJur1Navn1 = "Søren Ærø", IndflytJur1Navn2 = "", IndflytJur1Adresse1 = "Åvej 2",
                    IndflytJur1Adresse2 = "", IndflytJur1PostNr = "8000", IndflytJur1CprNr = "0101801234", IndflytJur1TelefonPrivat = "", IndflytJur1EMail = "s@eksempel.dk",
                    IndflytJur1TelefonMobil = "20304050", BrugerInit = "ABC", BogforFraflytterDato = MoveIn
                });

                // Passing the first message as the assertion text shows the guide's error if the
                // start fails.
                Assert.False(result.HasError(), result[0].Message);
                // `Single` requires exactly one message, and its `MessageInt` is the new guide's
                // `ForrStatID`.
                var id = result.Single().MessageInt;
                var lejerId = (int)sql.Scalar("select RecordId from ForrStat where ForrStatID = @p0 and ForrDefId = 100", id);
                // Terms, start month (the month code's group), method, running days and the one-off due
                // date (the running days' "+1LM" from the move-in date) come from the definition.
                Assert.Equal("4 2 4 3 2 20 30-04-2024", sql.Scalar("select concat(LejerNr, ' ', LejerStatus, ' ', OpkrStdAntalTerminer, ' ', OpkrStdStartMd, ' ', OpkrMetode, ' ', " +
                    "Lobedage, ' ', convert(varchar, IndflytOpkrEngangDato, 105)) from Lejer where LejerID = @p0", lejerId));
                var forrStat = new ForrStat(sql.ConnectionString);
                // In the started guide, the name comes from the input rather than guide 500.
                // `Brev1Nr` and `Brev2Nr` come from the definition in place of 9. `LejerAdresseID`
                // is reset from 77 to 0, and the J and N flags become true and false. The phase is
                // reset to `Done` false with no user, and the note text is reset while
                // `StatusSLVersion` stays.
                var values = Values(Guide(forrStat, id), "LejerL");
                Assert.Equal("Søren Ærø", values["IndflytJur1Navn1"]);
                Assert.Equal(3, values["Brev1Nr"]);
                Assert.Equal(4, values["Brev2Nr"]);
                Assert.Equal(0, values["LejerAdresseID"]);
                Assert.Equal(true, values["DigitalSignaturBenyttes"]);
                Assert.Equal(true, values["OpkrForsteTermin"]);
                Assert.Equal(false, values["OpkrForsteTerminSeparat"]);
                Assert.Equal(MoveIn, values["BogforFraflytterDato"]);
                Assert.Equal(new Dictionary<string, object> { ["Done"] = false }, Values(Guide(forrStat, id), "Fase1"));
                Assert.Equal("Tekst=0\r\nStatusSLVersion=2\r\n", Guide(forrStat, id).First(m => m.Id == "Noter").Data);
                // The stored archive is written back whole and reads back the same.
                var stored = forrStat.LoadForrStatById(id);
                var copy = new ForrstatData();
                copy.LoadFromStream(stored.Save());
                Assert.Equal(stored.Select(p => p.Key + "=" + p.Value.Data), copy.Select(p => p.Key + "=" + p.Value.Data));

                // `UpdateLetter` accepts letter 3 and writes `Brev3AfsendtDato`, but returns false
                // for letter 21.
                Assert.True(guide.UpdateLetter(lejerId, 3, new DateTime(2024, 4, 2)));
                Assert.False(guide.UpdateLetter(lejerId, 21, new DateTime(2024, 4, 2)));
                Assert.Equal(new DateTime(2024, 4, 2), sql.Scalar("select Brev3AfsendtDato from Lejer where LejerID = @p0", lejerId));
            }
        }

        [Fact]
        public void MoveOutGuideStartsAndUpdatesTheResident()
        {
            using (var sql = new DriftHost())
            {
                Setup(sql);
                var db = new BririZaDatabase(sql.DbId);
                var guide = new FraflytningsGuideClass(db.Server, db.Database, db.UserName, db.Password, false);

                // Unlike a move-in, a move-out works on the existing resident, and the new guide's
                // `RecordId` is that tenant, 50.
                var result = guide.StartGuide(new Fraflytningsdata
                {
                    LejerId = 50, BrugerInit = "ABC", FraflytningDato = new DateTime(2024, 3, 31), OpsigelsesDato = new DateTime(2024, 1, 10),
                    FraflytningsAarsag = 7, IstandPeriode = 14, OpsigelsesAarsag = 5, OpsigelsesVarsel = 3
                });

                Assert.False(result.HasError(), result[0].Message);
                var id = result.Single().MessageInt;
                Assert.Equal(50, sql.Scalar("select RecordId from ForrStat where ForrStatID = @p0 and ForrDefId = 200 and ForretningsGang = 236", id));
                // The notice date, both vacate dates (the move-out date), the cause, period and
                // notice fields are written to the tenant row, and `LejerStatus` moves from 2 to
                // 3.
                Assert.Equal("10-01-2024 31-03-2024 31-03-2024 7 14 5 3 3", sql.Scalar("select concat(convert(varchar, FraflytOpsagtDato, 105), ' ', convert(varchar, FraflytFrigorDato, 105), ' ', " +
                    "convert(varchar, FraflytFrigorDatoNy, 105), ' ', FraflytFrigorAarsag, ' ', FraflytIstandPeriode, ' ', FraflytOpsigAarsag, ' ', FraflytOpsigVarsel, ' ', LejerStatus) from Lejer where LejerID = 50"));
                var forrStat = new ForrStat(sql.ConnectionString);
                // The guide drops `GemData` and clears the former name. It takes `Brev1Nr` 5 and
                // `BrevOpsigelseNr` 8 from the definition and resets `FraflytAdresseOpdateret` to
                // false.
                var values = Values(Guide(forrStat, id), "LejerL");
                Assert.Equal("", values["FraflytJur1Navn1"]);
                Assert.False(values.ContainsKey("GemData"));
                Assert.Equal(5, values["Brev1Nr"]);
                Assert.Equal(8, values["BrevOpsigelseNr"]);
                Assert.Equal(false, values["FraflytAdresseOpdateret"]);
                Assert.Equal(new Dictionary<string, object> { ["Done"] = false }, Values(Guide(forrStat, id), "Fase1"));

                // An update carrying only the tenant and a new move-out date moves
                // `FraflytFrigorDatoNy`.
                var update = guide.UpdateGuide(id, new Fraflytningsdata { LejerId = 50, FraflytningDato = new DateTime(2024, 4, 30) });

                Assert.False(update.HasError(), update[0].Message);
                Assert.Equal(new DateTime(2024, 4, 30), sql.Scalar("select FraflytFrigorDatoNy from Lejer where LejerID = 50"));
                // On move-out, letter 2 writes `FraflytBrev2AfsendtDato`, while letter 9 is
                // refused.
                Assert.True(guide.UpdateLetter(50, 2, new DateTime(2024, 2, 1)));
                Assert.False(guide.UpdateLetter(50, 9, new DateTime(2024, 2, 1)));
                Assert.Equal(new DateTime(2024, 2, 1), sql.Scalar("select FraflytBrev2AfsendtDato from Lejer where LejerID = 50"));
            }
        }

        [Fact]
        public void MoveInSettingsComeFromTheGuidesDefinition()
        {
            using (var sql = new SqlServerHost())
            {
                Setup(sql);
                var db = new BririZaDatabase(sql.DbId);

                // Builds `Name=Value|` pairs from guide 500's definition. `Brev1Nr` and `Brev2Nr`
                // come from the definition's letter settings, letters it lacks (such as `Brev3Nr`)
                // are 0, J flags read as true, and `AdresseFunktionAfsnit3` is listed four times
                // at the end.
                var data = new IndflytningUpdater(db.Server, db.Database, db.UserName, db.Password).CreateUpdateData(500);

                Assert.StartsWith("Brev1Nr=3|Brev2Nr=4|Brev3Nr=0|", data);
                Assert.Contains("|Brev20Nr=0|BogforFraflytter=true|FraflytSynsFristPeriodeKode=0|", data);
                Assert.EndsWith("|DigitalSignaturBenyttes=true|AdresseFunktionAfsnit3=2|AdresseFunktionAfsnit3=2|AdresseFunktionAfsnit3=2|AdresseFunktionAfsnit3=2|", data);
            }
        }
    }
}
