/*
 * Enumerations are nested in one class, so each is named through it, as EnumTypes.LicensLevel;
 * most of them give explicit numeric values.
 */
namespace Opkraevningstjek.Classes
{
    public class EnumTypes
    {
        public enum OpkrTypeLevel
        {
            /// <summary>
            /// Values start at 1, so the default zero of this type matches no named member.
            /// </summary>
            Forening = 1,
            Boligudlejning = 2,
            Erhverv = 3
        }

        public enum LicensLevel
        {
            Simple = 1,
            SimpleMedGodkend = 2,            
            Almen = 3,
            Avanceret = 4
        }

        public enum AfstemningsLevel
        {
            Ejendom = 0,
            Lejer = 1
        }

        public enum GridDisplayArea
        {
            DaNone = 0,
            DaColumn = 1
        }
        
        public enum NavigateTo
        {
            Selskab = 0,
            Ejendom = 1,
            Lejemaal = 2,
            Lejer = 3
        }

        public enum ExportToPivotType
        {
            /// <summary>
            /// With no explicit values, these number from 0 in order, so EttExcel is 0 and EttWord
            /// is 4.
            /// </summary>
            EttExcel,
            EttPdf,
            EttRtf,
            EttHtml,
            EttWord
        }

        public enum DataMode
        {
            None, All, Selskab, Ejendom
        }

    }
}
