/*
 * Checks two things against one SQL Server host that xUnit shares across the class. First, staff
 * users are found by initials in any letter case. Second, writing a user's directory values either
 * leaves the open address version alone or closes it and opens a new one. Each test seeds its own
 * rows with `_sql.Run` before building the object under test from `_sql.ConnectionString`.
 */
using System;
using KonvBririZaToolbox.Sikkerhed;
using KonvBririZaToolbox.Update.Adresse;
using Tests.Support;
using Xunit;

namespace Toolbox.Tests
{
    /// <summary>
    /// Staff users. Bruger creates its procedure once per process, so these jobs share one host.
    /// </summary>
    public class UserTests : IClassFixture<SqlServerHost>
    {
        /// <summary>
        /// The single fixture instance xUnit creates for this class and hands to every test in it.
        /// </summary>
        private readonly SqlServerHost _sql;

        public UserTests(SqlServerHost sql)
        {
            _sql = sql;
        }

        [Fact]
        public void UserIsFoundByInitialsInAnyCase()
        {
            // The initials are stored in upper case with a Danish letter. The lookup below passes
            // them in lower case, so a match needs a case-insensitive comparison that also covers
            // Æ, Ø and Å. "ABC" has no row and must give false.
            _sql.Run("INSERT INTO Bruger (BrugerInit, BrugerNavn) VALUES ('ÅSE', 'Åse Ødegaard')");
            var bruger = new Bruger(_sql.ConnectionString);

            Assert.True(bruger.FindesBrugerIValdafen("åse"));
            Assert.False(bruger.FindesBrugerIValdafen("ABC"));
        }

        [Fact]
        public void ChangedDirectoryValuesGiveANewAddressVersion()
        {
            _sql.Run(@"
SET IDENTITY_INSERT Kode ON
INSERT INTO Kode (KodeId, KodeTabel, KodeTabelGruppe, KodeTekst) VALUES (45, 'FUNKTION', 45, 'Medarbejder')
SET IDENTITY_INSERT Kode OFF
SET IDENTITY_INSERT Bruger ON
INSERT INTO Bruger (BrugerId, BrugerInit, BrugerNavn) VALUES (7, 'KLA', 'Karen Larsen')
SET IDENTITY_INSERT Bruger OFF
INSERT INTO AdrFunk (TabelNavn, RecordId, AdresseIdent, Funktion) VALUES ('BRUGER', 7, 900, 45)
INSERT INTO Adresse (AdresseId, AdresseIdent, FraDato, Navn1, Adresse1, PostNr, Email) VALUES (5000, 900, '2020-01-01', 'Karen Larsen', 'Vej 1', '8000', 'kla@eksempel.dk')
INSERT INTO NextId (Navn, SidsteId) VALUES ('AdresseId', 5000)");
            // `same` repeats the stored name and email. `moved` uses lower-case initials, a new
            // street and a mobile number, and leaves name, postcode and email null.
            var same = new UpdateAdresseBruger { BrugerInit = "KLA", Navn1 = "Karen Larsen", Email = "kla@eksempel.dk" };
            var moved = new UpdateAdresseBruger { BrugerInit = "kla", Adresse1 = "Vej 2", TelefonMobil = "20304050" };

            same.UpdateUserFromAD(same, _sql.ConnectionString);
            // Unchanged values must keep exactly one open version, where `TilDato` is null, so no
            // new address row is written.
            Assert.Equal(1, _sql.Scalar("select count(*) from Adresse where AdresseIdent = 900 and TilDato is null"));

            moved.UpdateUserFromAD(moved, _sql.ConnectionString);
            var today = DateTime.Today;
            // The old version is closed on the day before today, so the closed row and the new row
            // that starts today do not overlap.
            Assert.Equal(today.AddDays(-1), _sql.Scalar("select TilDato from Adresse where AdresseId = 5000 and Adresse1 = 'Vej 1'"));
            // The new row gets `AdresseId` 5001, one past the 5000 seeded in `NextId`, and starts
            // today. It keeps name, postcode and email from the old version where `moved` left
            // them null, takes the new street and mobile number, and has `EmailKorrespondanceJN`
            // set to J.
            Assert.Equal($"{today:dd-MM-yyyy} Karen Larsen Vej 2 8000 20304050 kla@eksempel.dk J", _sql.Scalar("select concat(convert(varchar, FraDato, 105), ' ', Navn1, ' ', Adresse1, ' ', " +
                "PostNr, ' ', TelefonMobil, ' ', Email, ' ', EmailKorrespondanceJN) from Adresse where AdresseId = 5001 and AdresseIdent = 900 and TilDato is null"));
        }
    }
}
