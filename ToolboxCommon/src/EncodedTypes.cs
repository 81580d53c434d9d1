namespace ToolboxCommon
{
    /// <summary>
    /// The barcode types a tool can make. Each value is the value of ZXing's BarcodeFormat of the
    /// same name, so a cast turns one into the other.
    /// </summary>
    public enum EncodedTypes
    {
        AZTEC = 1,
        DATA_MATRIX = 32,
        QR_CODE = 2048,
        CODABAR = 2,
        CODE_39 = 4,
        CODE_93 = 8,
        CODE_128 = 16,
        EAN_8 = 64,
        EAN_13 = 128,
        ITF = 256,
        UPC_A = 16384,
        MSI = 131072,
        PLESSEY = 262144,
        PDF_417 = 1024,
    }
}
