namespace KonvBririZaToolbox.BrReader
{
    /// <summary>
    /// The record type of an archive entry, stored as an integer: a component stream (TPF0) or
    /// key=value text.
    /// </summary>
    public enum ObjektTyper
    {
        OtKomponent = 0,
        OtStrenge = 1
    }

    /// <summary>
    /// The value type byte in front of each property of a component stream; the numbers are those
    /// of Delphi's TValueType (vaNull, vaInt8, vaInt16, vaInt32, vaExtended, vaString, vaIdent,
    /// vaFalse, vaTrue, vaLString, vaDate, vaUTF8String), which the writer in TuObjektMappe uses.
    /// </summary>
    public enum Brconsts : byte
    {
        BrTypeNull = 0,
        BrTypeByte = 2,
        BrTypeInteger16 = 3,
        BrTypeInteger = 4,
        BrTypeDateTime = 5,
        BrTypeString8 = 6,
        BrTypeString8A = 7,
        BrTypeBooleanFalse = 8,
        BrTypeBooleanTrue = 9,
        BrTypeXml = 12,
        BrTypeOaDate = 17,
        BrTypeString8Encoding = 20
    }
}
