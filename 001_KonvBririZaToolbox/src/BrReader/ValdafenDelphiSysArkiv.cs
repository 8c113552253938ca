/*
 * Holds two integer signature values and Danish message templates as public static members; the
 * signatures are static but not readonly, so any code can assign them.
 */
namespace KonvBririZaToolbox.BrReader
{
    public class ValdafenDelphiSysArkiv
    {
        public static int ArkivSignature1 = 220368;
        public static int ArkivSignature2 = 230368;

        public class Constants
        {
            public static readonly string SFejlIKaldTilObjektetAfTypenHarIk = "Fejl i kald til {0}. Objektet af typen {1} har ikke et Id";
            public static readonly string SIkkeEnArkivStream = "Ikke en arkiv stream!";
            public static readonly string SIkkeEnKomponentstreamEllerKompon = "Ikke en komponentstream eller komponent tilknyttet";
            public static readonly string SSkulleLaeseMenArkivStreamSizeErK = "Skulle læse {0} men arkiv stream size er kun {1}";
        }

    }
}
