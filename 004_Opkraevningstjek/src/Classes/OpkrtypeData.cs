/*
 * Pairs a name with a number, both held as strings in public fields rather than in properties.
 */
namespace Opkraevningstjek.Classes
{
    public class OpkrtypeData
    {
        public string OpkrtypeNavn;
        public string OpkrtypeNr;
    }
}
