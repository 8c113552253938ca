/*
 * Builds a tree of financial units from flat rows, in which each row points to its parent through
 * MellemregningFinSelskabNr, and then answers lookups on that tree. Parse must run before the Find
 * methods: it sets sum units aside as standalone entries, attaches the other units under their
 * parents recursively, and records every placed unit in a flat list that the lookups search. Units
 * that cannot be reached from a root are kept in Unmapped.
 */
using System.Collections.Generic;
using System.Linq;
using BririZa.Legacy.Security.Helpers;
using BririZa.Legacy.Security.Model;

namespace BririZa.Legacy.Security.Mellemregning
{
    public class MellemregningsStruktur
    {
        /// <summary>
        /// Working set of non-sum units still to be placed. AddSubUnits removes each unit as it
        /// attaches it, so whatever is left after Parse could not be reached.
        /// </summary>
        private List<StruktureFinansEnhed> StrukturUnits { get; set; } = new List<StruktureFinansEnhed>();
        public List<MellemRegnFinselskab> Struktur { get; set; } = new List<MellemRegnFinselskab>();
        public List<StruktureFinansEnhed> SumEnheder { get; set; } = new List<StruktureFinansEnhed>();
        public List<StruktureFinansEnhed> Unmapped { get; set; } = new List<StruktureFinansEnhed>();

        /// <summary>
        /// Flat list of every placed node, sum units included, which the Find methods search.
        /// </summary>
        private List<MellemRegnFinselskab> AllUnits { get; set; } = new List<MellemRegnFinselskab>();

        public MellemregningsStruktur(bool ignoreStructureErrors = false)
        {
            IgnoreStructureErrors = ignoreStructureErrors;
        }

        public bool IgnoreStructureErrors { get; set; }

        /// <summary>
        /// Parse adds to the existing lists and does not clear them. A unit whose parent number is
        /// absent, is a sum unit, or forms a cycle is never reached from the roots. For example,
        /// units 1 (no parent), 2 (parent 1), 3 (parent 2) and 4 (parent 9) give the chain 1→2→3,
        /// and unit 4 stays unmapped.
        /// </summary>
        public void Parse(List<StruktureFinansEnhed> allUnits)
        {
            foreach (var unit in allUnits)
                if (unit.FinSumSelskabNJ)
                {
                    SumEnheder.Add(unit);
                    var sumEnhed = new MellemRegnFinselskab { Finselskab = unit };
                    AllUnits.Add(sumEnhed);
                    unit.IsMapped = true;
                }
                else
                {
                    StrukturUnits.Add(unit);
                }

            // The roots are the units that have no parent number.
            AddSubUnits(Struktur, null);

            if (StrukturUnits.Any())
            {
                Unmapped.AddRange(StrukturUnits);
                // When errors are ignored, the partial tree is kept and the leftover units are
                // reported only through Unmapped.
                if (!IgnoreStructureErrors)
                    throw new ParseException("Unable to parse strukture, items not mapped correctly");
            }
        }

        private void AddSubUnits(List<MellemRegnFinselskab> underEnheder, int? finselskabNr)
        {
            // ToList takes a snapshot because the matching units are removed from StrukturUnits
            // inside the loop.
            foreach (var strukturUnit in StrukturUnits.Where(e => e.MellemregningFinSelskabNr == finselskabNr).ToList())
            {
                var item = new MellemRegnFinselskab { Finselskab = strukturUnit };
                underEnheder.Add(item);
                AllUnits.Add(item);
                StrukturUnits.Remove(strukturUnit);
                AddSubUnits(item.UnderEnheder, strukturUnit.FinSelskabNr);
            }
        }

        /// <summary>
        /// Returns only the direct children of the first node with that number, not deeper levels;
        /// an unknown number or a sum unit gives an empty list.
        /// </summary>
        public IEnumerable<int> FindUnderFinansEnhederAsInt(int finSelskabNr)
        {
            var list = new List<int>();

            var mellemRegnFinselskab = AllUnits.Find(e => e.Finselskab.FinSelskabNr == finSelskabNr);
            if (mellemRegnFinselskab != null) list.AddRange(mellemRegnFinselskab.UnderEnheder.Select(c => c.Finselskab.FinSelskabNr));
            return list;
        }

        /// <summary>
        /// The range is inclusive and is based on unit numbers, not on tree position, and it
        /// includes sum units. Results come in ascending order, and a from value greater than the
        /// to value gives an empty list.
        /// </summary>
        public IEnumerable<int> FindFinansEnhederInStructureAsInt(int fromFinSelskabNr, int toFinSelskabNr)
        {
            var list = new List<int>();
            var unitsInRange = AllUnits.Where(e => e.Finselskab.FinSelskabNr >= fromFinSelskabNr && e.Finselskab.FinSelskabNr <= toFinSelskabNr).ToList();
            if (unitsInRange.Any())
            {
                var candidates = unitsInRange.Select(c => c.Finselskab.FinSelskabNr).ToList();
                candidates.Sort();
                list.AddRange(candidates);
            }

            return list;
        }

        /// <summary>
        /// Returns null when no placed unit has that number.
        /// </summary>
        public MellemRegnFinselskab FindFinansEnhed(int finSelskabNr)
        {
            return AllUnits.Find(e => e.Finselskab.FinSelskabNr == finSelskabNr);
        }

        /// <summary>
        /// The selected column names match the StruktureFinansEnhed properties.
        /// </summary>
        public string GetSql()
        {
            return "select FinselskabNr, FinSelskabId,FinKtoPlanStdId,FinSelskabNavn,MellemregningArtFra,MellemregningFinSelskabNr,MellemregningArtTil,FinSumSelskabNJ from finselskab (NOLOCK)";
        }
    }
}
