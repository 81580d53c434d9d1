namespace MeasureColor
{
    /// <summary>
    /// The text forms a picked colour is shown in. Each value is also the width, in DIP, that the
    /// pick window takes for that form's text (PickWindow.OnSourceInitialized).
    /// </summary>
    public enum ColorFormat
    {
        HEX = 96,
        RGB = 120,
        HSL = 136,
        CMYK = 168,
    }
}
