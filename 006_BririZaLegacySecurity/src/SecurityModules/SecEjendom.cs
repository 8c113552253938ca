/*
 * Turns rights strings into company entries, each holding exact property numbers or open-ended
 * bounds, and answers access as SQL WHERE fragments or in-memory IsVisible checks. ReadSecurity
 * fills ValidSelskaber and AllSelskaber, which keep accumulating across calls and are never
 * cleared; before any call the list is empty and active checks deny. A company entry numbered -1
 * stands for "*" (every company), and GetLevel places each entry in one of four cases that shape
 * the SQL. After every item the lists are re-sorted ascending, which the first-match lookups in
 * FindSelskab depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BririZa.Legacy.Security.Enum;
using BririZa.Legacy.Security.Helpers;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Model;
using BririZa.Legacy.Security.Sort;

namespace BririZa.Legacy.Security.SecurityModules;

public class SecEjendom : ISecEjendom
{
    public bool IsActive { get; set; } = true;

    public void ReadSecurity(List<SecurityItem> securityString)
    {
        foreach (var securityItem in securityString)
        {
            AddSecurity(securityItem);
        }
    }

    /// <summary>
    /// Set by "*" or "*:*" in the company part; once true it stays true.
    /// </summary>
    private bool AllSelskaber { get; set; } = false;

    /// <summary>
    /// One entry per company number, enforced by EnsureSelskab; -1 is the all-companies entry.
    /// </summary>
    private List<Selskab> ValidSelskaber { get; set; } = new();

    private void AddSecurity(SecurityItem element)
    {
        ParseSelskab(element);
        Cleanup();
        ValidSelskaber.Sort(new SelskabComparer());
        foreach (var selskab in ValidSelskaber)
        {
            // EjendomComparer looks at SelskabNr first, but AddEjendom never sets it, so all are 0
            // and the order falls to EjendomNr.
            selskab.Ejendomme.Sort(new EjendomComparer());
        }
    }

    private void Cleanup()
    {
        ValidSelskaber = ValidSelskaber.Distinct().ToList();
    }

    /// <summary>
    /// Expects at least two parts; extras are ignored. "*:10" gives entry 10 with Smaller (&lt;=
    /// 10), "5:*" gives 5 with Larger (&gt;= 5), "3:5" gives exact entries 3, 4 and 5, and a
    /// reversed range such as "5:3" adds nothing.
    /// </summary>
    private IEnumerable<Selskab> ParseSelskabInterval(string[] fromTo)
    {
        var returnValue = new List<Selskab>();

        var selskabFrom = fromTo[0];
        var selskabTo = fromTo[1];
        if (selskabFrom.Equals("*") && selskabTo.Equals("*"))
        {
            AllSelskaber = true;
            returnValue.Add(EnsureSelskab(-1));
            return returnValue;
        }

        if (selskabFrom.Equals("*"))
        {
            var toSelskab = Convert.ToInt32(selskabTo);
            // EnsureSelskab reuses an existing entry unchanged, so if 10 is already exact it stays
            // exact and no bound is recorded.
            returnValue.Add(EnsureSelskab(toSelskab, Direction.Smaller));
            return returnValue;
        }

        if (selskabTo.Equals("*"))
        {
            var fromSelskab = Convert.ToInt32(selskabFrom);
            returnValue.Add(EnsureSelskab(fromSelskab, Direction.Larger));
            return returnValue;
        }

        var fromSelskabNr = Convert.ToInt32(selskabFrom);
        var toSelskabNr = Convert.ToInt32(selskabTo);
        for (var loop = fromSelskabNr; loop <= toSelskabNr; loop++)
        {
            returnValue.Add(EnsureSelskab(loop));
        }

        return returnValue;
    }

    /// <summary>
    /// Null items and blank Rights are skipped; otherwise each comma-separated line is parsed on
    /// its own.
    /// </summary>
    private void ParseSelskab(SecurityItem item)
    {
        if (item == null)
        {
            return;
        }
        if (string.IsNullOrWhiteSpace(item.Rights))
        {
            return;
        }
        var lines = item.Rights.SplitSecurityString(',');
        foreach (var line in lines)
        {
            ParseLine(line);
        }
    }

    /// <summary>
    /// Returns the entries one company token refers to, creating them in ValidSelskaber as a side
    /// effect. A colon takes precedence over a dash as the range separator.
    /// </summary>
    private List<Selskab> ParseSelskaber(string selskabsNr)
    {
        var returnValue = new List<Selskab>();
        if (selskabsNr == "*")
        {
            AllSelskaber = true;
            returnValue.Add(EnsureSelskab(-1));
        }
        else if (selskabsNr.Contains(":") || selskabsNr.Contains("-"))
        {
            var parts = selskabsNr.Contains(":")
                ? selskabsNr.Split(':')
                : selskabsNr.Split('-');
            returnValue.AddRange(ParseSelskabInterval(parts));
        }
        else
        {
            // A non-numeric token makes Convert.ToInt32 throw a FormatException, leaving entries
            // already added in place.
            returnValue.Add(EnsureSelskab(Convert.ToInt32(selskabsNr)));
        }

        return returnValue;
    }

    /// <summary>
    /// The line needs at least two sections: sections[0] holds company tokens and sections[1]
    /// property tokens. Every property token is applied to every company the company tokens
    /// produce, so company part 1:3 with property part 7 grants property 7 in companies 1, 2 and 3.
    /// </summary>
    private void ParseLine(string element)
    {
        var sections = element.SplitSecurityString(',');
        var selskabParts = sections[0].Split(',');
        foreach (var selskabPart in selskabParts)
        {
            var selskabList = ParseSelskaber(selskabPart);
            var ejendomParts = sections[1].Split(',');
            foreach (var selskab in selskabList)
            {
                if (selskab == null)
                {
                    return;
                }
                foreach (var ejendomPart in ejendomParts)
                {
                    ParseEjendomItem(selskab, ejendomPart);
                }
            }
        }
    }

    /// <summary>
    /// The direction is only used when creating, so the first direction seen for a number wins.
    /// </summary>
    private Selskab EnsureSelskab(int selskabsNr, Direction direction = Direction.Equals)
    {
        var returnValue = ValidSelskaber.Find(c => c.SelskabNr == selskabsNr);
        if (returnValue == null)
        {
            returnValue = new Selskab() { SelskabNr = selskabsNr, CompareDirection = direction };
            ValidSelskaber.Add(returnValue);
        }

        return returnValue;
    }

    /// <summary>
    /// "*:*" grants all properties, "*:n" adds a &lt;= n bound, "n:*" a &gt;= n bound. Open bounds
    /// skip the duplicate check, while an explicit range adds only numbers with no entry of any
    /// direction yet.
    /// </summary>
    private void ParseEjendomItemInterval(Selskab inputSelskab, string[] fromTo)
    {
        string ejendomFrom = fromTo[0];
        string ejendomTo = fromTo[1];

        if (ejendomFrom == "*")
        {
            if (ejendomTo.Equals("*"))
            {
                inputSelskab.AllEjendomme = true;
            }
            else
            {
                var ejendomNr = Convert.ToInt32(ejendomTo);
                AddEjendom(inputSelskab, ejendomNr, Direction.Smaller);
            }

            return;
        }

        if (ejendomTo.Equals("*"))
        {
            var ejendomNr = Convert.ToInt32(ejendomFrom);
            AddEjendom(inputSelskab, ejendomNr, Direction.Larger);
            return;
        }

        var fromEjendom = Convert.ToInt32(ejendomFrom);
        var toEjendom = Convert.ToInt32(ejendomTo);
        //Vi tilføjer nu alle elementer i området, dog kun de der ikke allerede eksisterer.
        for (var loop = fromEjendom; loop <= toEjendom; loop++)
        {
            //Vi skal sikre os at der ikke allerede er en eller anden eksisterende post med samme ejendomNr
            if (inputSelskab.Ejendomme.TrueForAll(c => c.EjendomNr != loop))
            {
                AddEjendom(inputSelskab, loop);
            }
        }
    }

    /// <summary>
    /// Blank tokens add nothing, "*" grants all, ':' or '-' go to the interval parser, and a single
    /// number is added as exact unless an entry with that number already exists.
    /// </summary>
    private void ParseEjendomItem(Selskab inputSelskab, string ejendomNr)
    {
        if (string.IsNullOrWhiteSpace(ejendomNr))
        {
            return;
        }

        if (ejendomNr.Equals("*"))
        {
            inputSelskab.AllEjendomme = true;
            return;
        }

        if (ejendomNr.Contains(":") || ejendomNr.Contains("-"))
        {
            var parts = ejendomNr.Contains(":")
                ? ejendomNr.Split(':')
                : ejendomNr.Split('-');
            ParseEjendomItemInterval(inputSelskab, parts);
        }
        else
        {
            var numEjendomNr = Convert.ToInt32(ejendomNr);
            //Vi skal sikre os at der ikke allerede er en eller anden eksisterende post med samme ejendomNr
            if (inputSelskab.Ejendomme.TrueForAll(c => c.EjendomNr != numEjendomNr))
            {
                AddEjendom(inputSelskab, numEjendomNr);
            }
        }
    }

    private void AddEjendom(Selskab selskab, int ejendomNr, Direction direction = Direction.Equals)
    {
        var ejendom = new Ejendom() { EjendomNr = ejendomNr, CompareDirection = direction };
        selskab.Ejendomme.Add(ejendom);
    }

    /// <summary>
    /// With alias "e." and entry 5: Larger gives "e.Selskabnr &gt;= 5 " (with a trailing space),
    /// Smaller "e.Selskabnr &lt;= 5", anything else "e.Selskabnr = 5".
    /// </summary>
    private string GetSelskabCompareSql(Selskab selskab, string sqlAlias = "")
    {
        var sb = new StringBuilder();
        switch (selskab.CompareDirection)
        {
            case Direction.Larger:
                sb.Append($"{sqlAlias}Selskabnr >= {selskab.SelskabNr} ");
                break;
            case Direction.Smaller:
                sb.Append($"{sqlAlias}Selskabnr <= {selskab.SelskabNr}");
                break;
            default:
                sb.Append($"{sqlAlias}Selskabnr = {selskab.SelskabNr}");
                break;
        }

        return sb.ToString();
    }

    /// <summary>
    /// ORs together only the open-ended property bounds; exact numbers are left for the IN list
    /// GetEjendomSql builds. Example with company test: company 5 with &lt;= 10 and &gt;= 100 gives
    /// "(e.Selskabnr = 5 and e.EjendomNr &lt;= 10)" then " Or (e.Selskabnr = 5 and e.EjendomNr
    /// &gt;= 100)".
    /// </summary>
    private string GetCompareSql(Selskab selskab, bool addSelskabnr, string sqlAlias = "")
    {
        var sb = new StringBuilder();
        var binder = "";
        var compareSelskab = "";
        if (addSelskabnr)
        {
            compareSelskab = GetSelskabCompareSql(selskab, sqlAlias);
        }

        foreach (var ejendom in selskab.Ejendomme)
        {
            switch (ejendom.CompareDirection)
            {
                case Direction.Larger:
                    if (addSelskabnr)
                    {
                        sb.AppendLine($"{binder}({compareSelskab} and {sqlAlias}EjendomNr >= {ejendom.EjendomNr})");
                    }
                    else
                    {
                        sb.AppendLine($"{binder}({sqlAlias}EjendomNr >= {ejendom.EjendomNr})");
                    }

                    binder = " Or ";
                    break;
                case Direction.Smaller:
                    if (addSelskabnr)
                    {
                        sb.AppendLine($"{binder}({compareSelskab} and {sqlAlias}EjendomNr <= {ejendom.EjendomNr})");
                    }
                    else
                    {
                        sb.AppendLine($"{binder}({sqlAlias}EjendomNr <= {ejendom.EjendomNr})");
                    }

                    binder = " Or ";
                    break;
            }
        }

        // With no bounds the result is the bare company test, or empty when addSelskabnr is false;
        // GetEjendomSql checks for both outcomes.
        if (sb.Length <= 0)
        {
            sb.Append(compareSelskab);
        }

        return sb.ToString();
    }


    /// <summary>
    /// " e " becomes "e.", "e." is kept, and null or blank yields no prefix so bare column names
    /// are used.
    /// </summary>
    private string MakeCorrectSqlAlias(string alias = "")
    {
        if (string.IsNullOrWhiteSpace(alias))
        {
            return "";
        }

        var returnValue = alias.Trim();
        if (returnValue.EndsWith("."))
        {
            return returnValue;
        }

        return returnValue + ".";
    }

    /// <summary>
    /// 0: all companies, all properties; 1: all companies, listed properties; 2: numbered company,
    /// all properties; 3: numbered company, listed properties.
    /// </summary>
    private int GetLevel(Selskab selskab)
    {
        if (selskab.SelskabNr == -1)
        {
            return selskab.AllEjendomme ? 0 : 1;
        }

        return selskab.AllEjendomme ? 2 : 3;
    }

    /// <summary>
    /// Joins only exact numbers, e.g. "4,9"; with none it returns "-1" so the generated IN list is
    /// never empty, which SQL would reject.
    /// </summary>
    private string GetEjendommeAsCommaList(Selskab selskab)
    {
        var returnValue = string.Join(",", selskab.Ejendomme.Where(c => c.CompareDirection == Direction.Equals).Select(c => c.EjendomNr));
        if (string.IsNullOrWhiteSpace(returnValue))
        {
            returnValue = "-1";
        }

        return returnValue;
    }

    /// <summary>
    /// ORs one clause per company entry inside outer parentheses; an inactive filter yields
    /// "(1=1)".
    /// </summary>
    public string GetEjendomSql(string alias = "")
    {
        if (!IsActive)
        {
            return "(1=1)";
        }

        var sb = new StringBuilder();
        sb.Append("(");
        var binder = "";
        var sqlAlias = MakeCorrectSqlAlias(alias);
        bool validConditionApplied = false;
        foreach (var selskab in ValidSelskaber)
        {
            switch (GetLevel(selskab))
            {
                case 0:
                    sb.AppendLine(binder + "(1=1)");
                    validConditionApplied = true;
                    break;
                case 1:
                    var sqlLevel1 = GetCompareSql(selskab, false, sqlAlias);
                    if (!string.IsNullOrWhiteSpace(sqlLevel1))
                    {
                        // Level 1 has no company restriction: rows pass by any property bound or
                        // by the IN list.
                        sb.AppendLine(binder + "(" + sqlLevel1 + " Or " + sqlAlias + "EjendomNr in (" + GetEjendommeAsCommaList(selskab) + "))");
                    }
                    else
                    {
                        // Without bounds the SelskabNr self-comparison only excludes rows whose
                        // SelskabNr is NULL, so the IN list decides.
                        sb.AppendLine(binder + "(" + sqlAlias + "SelskabNr = " + sqlAlias + "SelskabNr and " + sqlAlias +
                                      "EjendomNr in (" + GetEjendommeAsCommaList(selskab) + "))");
                    }

                    validConditionApplied = true;
                    break;
                case 2:
                    var sqlLevel2 = GetCompareSql(selskab, true, sqlAlias);
                    // For an entry without property bounds GetCompareSql returns just the company
                    // test, granting every property of that company.
                    sb.AppendLine(binder + "(" + sqlLevel2 + ")");
                    validConditionApplied = true;
                    break;
                case 3:
                    var sqlLevel3 = GetCompareSql(selskab, true, sqlAlias);
                    var selskabSql = GetSelskabCompareSql(selskab, sqlAlias);
                    // SQL binds AND tighter than OR, so this reads (company and IN list) Or
                    // bounds; the bounds part appears only when GetCompareSql returned more than
                    // the bare company test. Example: 5 with exact 4, 9 and >= 100 gives "(
                    // e.Selskabnr = 5 and e.EjendomNr in (4,9) Or (e.Selskabnr = 5 and e.EjendomNr
                    // >= 100))".
                    sb.AppendLine(binder + "( " + selskabSql + " and " + sqlAlias + "EjendomNr in (" +
                                  GetEjendommeAsCommaList(selskab) + ")" + (sqlLevel3 == selskabSql ? "" : " Or " + sqlLevel3) + ")");
                    validConditionApplied = true;
                    break;
            }

            binder = " Or ";
        }

        // Every level case sets the flag, so this only fires for an empty ValidSelskaber; 1=2 then
        // denies every row.
        if (!validConditionApplied)
        {
            sb.AppendLine("(1=2)");
        }

        sb.Append(")");
        return sb.ToString();
    }

    /// <summary>
    /// Any -1 entry grants all companies; numbered entries count only when they carry property
    /// rights, so a company listed without properties is not granted here.
    /// </summary>
    public string GetSelskabSql(string alias = "")
    {
        if (!IsActive)
        {
            return "(1=1)";
        }

        var sb = new StringBuilder();
        sb.Append("(");
        var binder = "";
        var sqlAlias = MakeCorrectSqlAlias(alias);
        bool validConditionApplied = false;
        foreach (var selskab in ValidSelskaber)
        {
            switch (GetLevel(selskab))
            {
                case 0:
                case 1:
                    sb.AppendLine(binder + "(1=1)");
                    validConditionApplied = true;
                    break;
                case 2:
                case 3:
                    if (selskab.Ejendomme.Any() || selskab.AllEjendomme)
                    {
                        var sqlLevel = GetSelskabCompareSql(selskab, sqlAlias);
                        sb.AppendLine(binder + "(" + sqlLevel + ")");
                        validConditionApplied = true;
                    }

                    break;
            }

            binder = " Or ";
        }

        if (!validConditionApplied)
        {
            sb.AppendLine("(1=2)");
        }

        sb.Append(")");
        return sb.ToString();
    }

    /// <summary>
    /// Order: exact number, then the first Smaller bound at or above it, then the first Larger
    /// bound at or below it, then the -1 entry. With [3 Larger, 10 Smaller], FindSelskab(5) returns
    /// the 10 entry and FindSelskab(20) the 3 entry.
    /// </summary>
    private Selskab FindSelskab(int selskabNr)
    {
        var returnValue = ValidSelskaber.Find(s => s.SelskabNr == selskabNr);
        if (returnValue != null)
        {
            return returnValue;
        }

        returnValue = ValidSelskaber.Find(s => s.SelskabNr >= selskabNr && s.CompareDirection == Direction.Smaller);
        if (returnValue != null)
        {
            return returnValue;
        }

        returnValue = ValidSelskaber.Find(s => s.SelskabNr <= selskabNr && s.CompareDirection == Direction.Larger);
        if (returnValue != null)
        {
            return returnValue;
        }

        return ValidSelskaber.Find(s => s.SelskabNr == -1);
    }

    /// <summary>
    /// Because FindSelskab falls back to the -1 entry, a company without its own entry is judged by
    /// the -1 rules again in the second step.
    /// </summary>
    public bool IsVisible(int selskabNr, int ejendomNr)
    {
        if (!IsActive)
        {
            return true;
        }

        // With all companies granted, the property rules of the -1 entry apply to every company,
        // besides the company's own rules.
        if (AllSelskaber)
        {
            var fromBackdoor = FindSelskab(-1);
            if (fromBackdoor != null)
            {
                if (fromBackdoor.AllEjendomme)
                {
                    return true;
                }

                if (fromBackdoor.Ejendomme.Exists(e => IsCovered(e, ejendomNr))) return true;
            }
        }

        // The company's own rules.
        {
            var selskab = FindSelskab(selskabNr);
            if (selskab != null)
            {
                if (selskab.AllEjendomme)
                {
                    return true;
                }

                return selskab.Ejendomme.Exists(e => IsCovered(e, ejendomNr));
            }
        }

        return false;
    }

    /// <summary>
    /// A Larger entry 100 covers 150 but not 99; a Smaller entry covers its number and below.
    /// </summary>
    private static bool IsCovered(Ejendom ejendom, int ejendomNr) => ejendom.CompareDirection switch
    {
        Direction.Larger => ejendomNr >= ejendom.EjendomNr,
        Direction.Smaller => ejendomNr <= ejendom.EjendomNr,
        _ => ejendomNr == ejendom.EjendomNr
    };

    /// <summary>
    /// Checks company rights in the same order as FindSelskab and, unlike GetSelskabSql, does not
    /// require property entries.
    /// </summary>
    public bool IsVisible(int selskabNr)
    {
        if (!IsActive)
        {
            return true;
        }

        if (AllSelskaber)
        {
            return true;
        }

        if (ValidSelskaber.Exists(s => s.SelskabNr == selskabNr))
        {
            return true;
        } 
        
        //Lav test for selskaber der er mindre end aktuelle selskab.
        if (ValidSelskaber.Exists(s => s.SelskabNr >= selskabNr &&
                                       s.CompareDirection == Direction.Smaller))
        {
            return true;
        }

        //Lav test for selskaber der er større end aktuelle selskab.
        if (ValidSelskaber.Exists(s => s.SelskabNr <= selskabNr &&
                                       s.CompareDirection == Direction.Larger))
        {
            return true;
        }

        return false;
    }
}
