/*
 * Pairs an integer number with a name as two settable properties.
 */
namespace Opkraevningstjek.Classes
{
    public class SelskabData
    {
        public int SelskabNr { get; set; }
        public string SelskabNavn { get; set; }
    }
}
