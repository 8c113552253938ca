/*
 * Collects the financial unit numbers that may be shown, optionally expanding granted units to
 * their sub-units through a MellemregningsStruktur, and reports them as an SQL IN condition or an
 * IsVisible check. ReadSecurity stores the structure first, parses every item, and only then runs
 * Distinct and sorts by number, so the structure must come in the same call. Without a structure,
 * ranges become every integer in between and no cascading happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BririZa.Legacy.Security.Helpers;
using BririZa.Legacy.Security.Interfaces;
using BririZa.Legacy.Security.Model;
using BririZa.Legacy.Security.Sort;
using BririZa.Legacy.Security.Mellemregning;

namespace BririZa.Legacy.Security.SecurityModules;

public class SecFinansEnhed : ISecFinansEnhed
{
    public bool IsActive { get; set; } = true;

    private bool AllFinansEnheder { get; set; } = false;

    private List<FinansEnhed> ImportedFinansEnheder { get; set; } = new();
    private List<FinansEnhed> ValidFinansEnheder { get; set; } = new();

    private MellemregningsStruktur Mellemregning { get; set; } = null;

    public void ReadSecurity(List<SecurityItem> securityItems, MellemregningsStruktur mellemregningsStruktur)
    {
        Mellemregning = mellemregningsStruktur;
        foreach (var securityItem in securityItems)
        {
            AddSecurity(securityItem);
        }

        Cleanup();
        ValidFinansEnheder.Sort(new FinansenhedComparer());
    }

    /// <summary>
    /// With cascade on and a structure present, it looks up the unit's node and, when its
    /// FinSumSelskabNJ is false, adds each direct sub-unit with cascade forced on, so the walk
    /// continues down the tree until it meets nodes whose flag is true or that have no sub-units.
    /// </summary>
    private void AddFinansEnheder(int finSelskabNr, bool cascade)
    {
        var element = ImportedFinansEnheder.Find(c => c.FinSelskabNr == finSelskabNr);
        if (element != null)
        {
            return;
        }

        element = new FinansEnhed() { FinSelskabNr = finSelskabNr, Cascade = cascade };
        ValidFinansEnheder.Add(element);
        if (!cascade || Mellemregning == null)
        {
            return;
        }

        var finSelskab = Mellemregning.FindFinansEnhed(finSelskabNr);
        if (!finSelskab.Finselskab.FinSumSelskabNJ)
        {
            foreach (var underSelskab in finSelskab.UnderEnheder)
            {
                AddFinansEnheder(underSelskab.Finselskab.FinSelskabNr, true);
            }
        }
    }

    private void AddSecurity(SecurityItem element)
    {
        Parse(element);
    }

    /// <summary>
    /// Example: 10:12 without a structure adds 10, 11 and 12; with one, only the numbers the
    /// structure returns for that range are added. A reversed range adds nothing in the loop case.
    /// </summary>
    private void ParseInterval(SecurityItem item, int from, int to)
    {
        if (Mellemregning != null)
        {
            var validSelskaber = Mellemregning.FindFinansEnhederInStructureAsInt(from, to).ToList();
            foreach (var selskab in validSelskaber)
            {
                AddFinansEnheder(selskab, item.Cascading);
            }
        }
        else
        {
            //Vi tilføjer nu alle elementer i området, dog kun de der ikke allerede eksisterer.
            for (var loop = from; loop <= to; loop++)
            {
                AddFinansEnheder(loop, item.Cascading);
            }
        }
    }

    private void Parse(SecurityItem item)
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
            // Any line containing '*' anywhere grants all units, and the flag is never cleared.
            if (line.Contains("*"))
            {
                AllFinansEnheder = true;
            }
            else if (line.Contains(":") || line.Contains("-"))
            {
                // A colon wins over a dash; non-numeric parts make Convert.ToInt32 throw
                // FormatException.
                var parts = line.Contains(":")
                    ? line.Split(':')
                    : line.Split('-');
                var fromFinSelskabNr = Convert.ToInt32(parts[0]);
                var toFinSelskabNr = Convert.ToInt32(parts[1]);
                ParseInterval(item, fromFinSelskabNr, toFinSelskabNr);
            }
            else
            {
                var finSelskabNr = Convert.ToInt32(line);
                AddFinansEnheder(finSelskabNr, item.Cascading);
            }
        }
    }

    private void Cleanup()
    {
        ValidFinansEnheder = ValidFinansEnheder.Distinct().ToList();
    }

    /// <summary>
    /// Inactive or "*" gives (1=1), no units gives (1=2); otherwise alias "f" and units 3 and 7
    /// give "( f.FinselskabNr in (3,7))" plus a line break. The alias is used as given with a dot
    /// appended.
    /// </summary>
    public string GetAsSql(string alias = "")
    {
        if (!IsActive)
        {
            return "(1=1)";
        }

        if (AllFinansEnheder)
        {
            return "(1=1)";
        }

        if (!ValidFinansEnheder.Any())
        {
            return "(1=2)";
        }

        var sb = new StringBuilder();
        var sqlAlias = string.IsNullOrWhiteSpace(alias) ? "" : alias + ".";
        var listOfFinEnheder = string.Join(",", ValidFinansEnheder.Select(c => c.FinSelskabNr));
        sb.AppendLine("( " + sqlAlias + "FinselskabNr in (" + listOfFinEnheder + "))");

        return sb.ToString();
    }

    public bool IsVisible(int finSelskabNr)
    {
        if (!IsActive)
        {
            return true;
        }

        if (AllFinansEnheder)
        {
            return true;
        }

        return ValidFinansEnheder.Exists(s => s.FinSelskabNr == finSelskabNr);
    }
}
