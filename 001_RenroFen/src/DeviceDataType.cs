namespace RenroFen
{
    public enum DeviceDataType
    {
        Unknown,    // Unknown data type
        NFCv1,      // NFC RF data version1
        NFCv2,      // NFC RF data version2
        RalvonexPen,	//Pen OID
        GolemArcana,    // Pen ID(v1.0) for GolemArcana
        /// <summary>
        /// Must be exactly 6 bytes; any other length decodes to 0,0.
        /// </summary>
        PenCoordinates, // Pen coordinates, x and y, data length is 6
    }
}
