/*
 * Unit tests for the security library without a database. Property rights are written as quoted
 * CSV strings, encoded as the host stores them, and read into a fresh SecurityModule. Each is
 * checked both as a SQL filter and through IsVisible. Finance unit rights are checked against a
 * small hand-built unit structure, including cascading and ranges. The last test applies the
 * rights to in-memory rows through the queryable extensions. Flat is shared with
 * SecurityInitializerTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BririZa.Legacy.Security;
using BririZa.Legacy.Security.Extensions;
using BririZa.Legacy.Security.Helpers;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Mellemregning;
using BririZa.Legacy.Security.Model;
using BririZa.Legacy.Security.SecurityModules;
using Xunit;

namespace Libs.Tests
{
    public class SecurityTests
    {
        // The host stores rights as base64 of cp1252 text without the padding.
        private static SecurityItem Rights(string rights, bool cascading = false)
        {
            var encoded = Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes(rights)).TrimEnd('=');
            return new SecurityItem(encoded, cascading, "test");
        }

        /// <summary>
        /// Collapses every run of spaces and line breaks into one space, so the expected SQL does
        /// not depend on the generator's layout.
        /// </summary>
        internal static string Flat(string sql) => string.Join(" ", sql.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));

        private static SecEjendom Ejendom(params string[] rights)
        {
            // A new module per call keeps one test's rights out of another's.
            var module = new SecurityModule();
            module.EjendomSecurity.ReadSecurity(rights.Select(r => Rights(r)).ToList());
            return (SecEjendom)module.EjendomSecurity;
        }

        [Fact]
        public void RightsAreDecodedFromBase64WithoutPadding()
        {
            Assert.Equal("Søren", RightsDecode.Decode(Convert.ToBase64String(Encoding.GetEncoding(1252).GetBytes("Søren")).TrimEnd('=')));
            Assert.Equal("", RightsDecode.Decode(null));
            // Splitting follows CSV quoting: the doubled quotes in the first field become single
            // quotes, and its inner comma does not split it.
            Assert.Equal(new[] { "1,\"5,7\"", "2,*" }, "\"1,\"\"5,7\"\"\",\"2,*\"".SplitSecurityString(','));
        }

        [Fact]
        public void PropertyRightsBecomeFiltersAndChecks()
        {
            // Two rights: properties 5 and 7 in company 1, and every property in company 2.
            var sec = Ejendom("\"1,\"\"5,7\"\"\",\"2,*\"");
            Assert.Equal("(( Selskabnr = 1 and EjendomNr in (5,7)) Or (Selskabnr = 2) )", Flat(sec.GetEjendomSql()));
            Assert.Equal("((e.Selskabnr = 1) Or (e.Selskabnr = 2) )", Flat(sec.GetSelskabSql("e")));
            Assert.True(sec.IsVisible(1, 7));
            Assert.False(sec.IsVisible(1, 6));
            Assert.True(sec.IsVisible(2, 99));
            // Company 3 has no right, so it is hidden even when no property number is given.
            Assert.False(sec.IsVisible(3));
        }

        [Fact]
        public void OpenEndedPropertyRightsKeepTheirRange()
        {
            // "100:*" is an open range, meaning property 100 and up in company 1. It is kept apart
            // from the single property 5.
            var sec = Ejendom("\"1,\"\"5,100:*\"\"\"");
            Assert.Equal("(( Selskabnr = 1 and EjendomNr in (5) Or (Selskabnr = 1 and EjendomNr >= 100) ) )", Flat(sec.GetEjendomSql()));
            Assert.True(sec.IsVisible(1, 150));
            Assert.True(sec.IsVisible(1, 5));
            // 50 lies between the listed 5 and the start of the range, so it is hidden.
            Assert.False(sec.IsVisible(1, 50));

            // With every company granted, the filter drops the company condition and puts the
            // range first.
            var all = Ejendom("\"*,\"\"5,100:*\"\"\"");
            Assert.Equal("(((EjendomNr >= 100) Or EjendomNr in (5)) )", Flat(all.GetEjendomSql()));
            Assert.True(all.IsVisible(4, 120));
        }

        [Fact]
        public void ACompanysOwnRightKeepsItsCompanyBesideAnAllCompaniesRight()
        {
            var sec = Ejendom("\"*,1\",\"9,3\"");
            // SelskabNr = SelskabNr holds for every non-null value, so property 1 passes in any
            // company while property 3 stays tied to company 9.
            Assert.Equal("((SelskabNr = SelskabNr and EjendomNr in (1)) Or ( Selskabnr = 9 and EjendomNr in (3)) )", Flat(sec.GetEjendomSql()));
            Assert.True(sec.IsVisible(9, 3));
            Assert.True(sec.IsVisible(9, 1));
            // Company 2 is covered only by the all-companies right, which grants property 1 and
            // not 3.
            Assert.False(sec.IsVisible(2, 3));
        }

        [Fact]
        public void NoRightsShowNothingAndSwitchedOffShowsAll()
        {
            var sec = Ejendom();
            // No rights give an always-false filter, while "*,*" gives an always-true one.
            Assert.Equal("((1=2) )", Flat(sec.GetEjendomSql()));
            Assert.Equal("((1=1) )", Flat(Ejendom("\"*,*\"").GetEjendomSql()));

            var module = new SecurityModule();
            module.ActivateModule(new SecurityActivation { Name = "SecEjendomActive", IsEnabled = false });
            // This name differs from the setting only in case and still switches off the finance
            // unit filter. The unknown name is accepted without an exception.
            module.ActivateModule(new SecurityActivation { Name = "SECFINANSENHEDACTIVE", IsEnabled = false });
            module.ActivateModule(new SecurityActivation { Name = "Unknown", IsEnabled = false });
            // With the module switched off, the filter has no outer parentheses, unlike filters
            // built from read rights.
            Assert.Equal("(1=1)", module.EjendomSecurity.GetEjendomSql());
            Assert.Equal("(1=1)", module.FinansEnhedSecurity.GetAsSql());
            Assert.True(module.EjendomSecurity.IsVisible(9, 9));
        }

        private static MellemregningsStruktur Structure()
        {
            // 1 is the root with 2 and 3 below it; 4 sits below 3; 9 is a sum unit.
            var units = new List<StruktureFinansEnhed>
            {
                new StruktureFinansEnhed { FinSelskabNr = 1 },
                new StruktureFinansEnhed { FinSelskabNr = 2, MellemregningFinSelskabNr = 1 },
                new StruktureFinansEnhed { FinSelskabNr = 3, MellemregningFinSelskabNr = 1 },
                new StruktureFinansEnhed { FinSelskabNr = 4, MellemregningFinSelskabNr = 3 },
                new StruktureFinansEnhed { FinSelskabNr = 9, FinSumSelskabNJ = true },
            };
            var structure = new MellemregningsStruktur();
            structure.Parse(units);
            return structure;
        }

        [Fact]
        public void FinanceUnitRightsCascadeThroughTheStructure()
        {
            var structure = Structure();
            // Only the direct children of 1; unit 4 sits one level lower.
            Assert.Equal(new[] { 2, 3 }, structure.FindUnderFinansEnhederAsInt(1));
            // Starting at 3, the result holds 3, its child 4 and the sum unit 9.
            Assert.Equal(new[] { 3, 4, 9 }, structure.FindFinansEnhederInStructureAsInt(3, 10));

            var cascading = new SecFinansEnhed();
            // A cascading right on 3 covers 3 and its child 4 but not its sibling 2.
            cascading.ReadSecurity(new List<SecurityItem> { Rights("3", true) }, structure);
            Assert.Equal("( f.FinselskabNr in (3,4))", cascading.GetAsSql("f").Trim());
            Assert.True(cascading.IsVisible(4));
            Assert.False(cascading.IsVisible(2));

            var range = new SecFinansEnhed();
            // The range 2:5 keeps only units present in the structure. Here that is 2, 3 and 4; 5
            // does not exist.
            range.ReadSecurity(new List<SecurityItem> { Rights("2:5") }, structure);
            Assert.Equal("( FinselskabNr in (2,3,4))", range.GetAsSql().Trim());

            var none = new SecFinansEnhed();
            none.ReadSecurity(new List<SecurityItem>(), structure);
            // No rights give an always-false filter.
            Assert.Equal("(1=2)", none.GetAsSql());
        }

        [Fact]
        public void AStructureWithAnOrphanIsRejected()
        {
            var units = new List<StruktureFinansEnhed>
            {
                new StruktureFinansEnhed { FinSelskabNr = 1 },
                new StruktureFinansEnhed { FinSelskabNr = 5, MellemregningFinSelskabNr = 7 },
            };
            // Unit 5 names 7 as its parent, which is not in the list, so strict parsing throws.
            Assert.Throws<ParseException>(() => new MellemregningsStruktur().Parse(units));
            // The lenient structure parses anyway and keeps the orphan in Unmapped.
            var lenient = new MellemregningsStruktur(true);
            lenient.Parse(units);
            Assert.Equal(5, lenient.Unmapped.Single().FinSelskabNr);
        }

        /// <summary>
        /// One row class implements all three interfaces, so the same type can feed each queryable
        /// filter.
        /// </summary>
        private class Row : IEjendom, ISelskab, IFinansEnhed
        {
            public int SelskabNr { get; set; }
            public int EjendomNr { get; set; }
            public bool AllEjendomme { get; set; }
            public List<Ejendom> Ejendomme { get; set; }
            public int FinSelskabNr { get; set; }
        }

        [Fact]
        public void QueryableFiltersApplyTheRights()
        {
            var sec = Ejendom("\"1,\"\"5,7\"\"\"");
            var rows = new[] { new Row { SelskabNr = 1, EjendomNr = 5 }, new Row { SelskabNr = 1, EjendomNr = 6 }, new Row { SelskabNr = 2, EjendomNr = 5 } };
            // Only company 1 property 5 passes: property 6 is not granted and company 2 has no
            // right.
            Assert.Equal(new[] { 5 }, rows.AsQueryable<IEjendom>().ApplyEjendomSecurity(sec).Select(r => r.EjendomNr).ToArray());
            // The company filter keeps both company 1 rows whatever their property.
            Assert.Equal(new[] { 1, 1 }, rows.AsQueryable<ISelskab>().ApplySelskabSecurity(sec).Select(r => r.SelskabNr).ToArray());

            var fin = new SecFinansEnhed();
            // No structure is passed, since a plain right on unit 2 does not cascade.
            fin.ReadSecurity(new List<SecurityItem> { Rights("2") }, null);
            var units = new[] { new Row { FinSelskabNr = 1 }, new Row { FinSelskabNr = 2 } };
            Assert.Equal(new[] { 2 }, units.AsQueryable<IFinansEnhed>().ApplyFinansEnhedSecurity(fin).Select(u => u.FinSelskabNr).ToArray());
        }
    }
}
