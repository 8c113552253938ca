/*
 * A plain data holder for one display row per selskab and collection type: collected amounts for
 * the last, the current period and now, a difference, and approval user, date and text.
 */
using System;

namespace Opkraevningstjek
{
  public class SelskabDisplayData
  {
    public int selskab { get; set; }
    public string opkrtype { get; set; }
    public string opkrtekst { get; set; }
    public string opkrtypedisplayTekst { get; set; }
    public decimal opkravetlast { get; set; }
    public decimal opkravetinperiode { get; set; }
    public decimal opkravetnow { get; set; }
    public decimal difference { get; set; }
    public string godkendtaf { get; set; }
    public DateTime? godkendt { get; set; }
    public string godkendttekst { get; set; }
  }
}
