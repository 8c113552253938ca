using System;

namespace Opkraevningstjek
{
  /// <summary>
  /// One display row of a property's charge result for a single charge type: the company row with
  /// the property, the posting id its approval refers to and the month's further figures.
  /// </summary>
  public class EjendomDisplayData : SelskabDisplayData
  {
    public int ejendom { get; set; }
    public string opkrGruppe { get; set; }
    public int boligposid { get; set; }
    public decimal calculatednow { get; set; }
    public decimal difference1 { get; set; }
    public decimal difference2 { get; set; }
    public decimal oldersum { get; set; }

    // The names the company loader AlmenForm.GetSelskabDisplayData sets; they write the fields above.
    public int SelskabNr { set { selskab = value; } }
    public int EjendomNr { set { ejendom = value; } }
    public string EjendomNavn { get; set; }
    public string OpkrTypeDisplayTekst { set { opkrtypedisplayTekst = value; } }
    public int OpkrGruppe { set { opkrGruppe = value.ToString(); } }
    public int Opkrtype { set { opkrtype = value.ToString(); } }
    public string OpkrTekst { set { opkrtekst = value; } }
    public int Godkendt { get; set; }
    public string GodkendtAf { set { godkendtaf = value; } }
    public string GodkendtTekst { set { godkendttekst = value; } }
    public decimal OpkravetLast { set { opkravetlast = value; } }
    public decimal OpkravetInPeriode { set { opkravetinperiode = value; } }
    public decimal OpkravetNow { set { opkravetnow = value; } }
    public decimal CalculatedNow { set { calculatednow = value; } }
    public decimal OldersSum { set { oldersum = value; } }
    public DateTime? OpkraevetDato { get; set; }

    public void SetDifference()
    {
      difference1 = opkravetnow - opkravetlast;
      difference2 = calculatednow - opkravetlast;
    }
  }
}
