/*
 * Lists the languages offered for recognition, each tagged with the key of its display text in
 * Strings. English comes first, so it is the value 0 and the default of the type.
 */
namespace RecognizeText
{
    using System.ComponentModel;

    /// <summary>The languages text is recognised in; each is shown by its Strings key.</summary>
    public enum RecognizeLanguage
    {
        /// <summary>
        /// English has no case in LanguageDownloader.GetLanguageCode and reaches its file through
        /// the default branch.
        /// </summary>
        [Description("langEnglish")] English,
        [Description("langChineseSimple")] ChineseSimple,
        [Description("langChineseTraditional")] ChineseTraditional,
        [Description("langChineseSimpleVert")] ChineseSimpleVert,
        [Description("langChineseTraditionalVert")] ChineseTraditionalVert,
        [Description("langCzech")] Czech,
        [Description("langFrench")] French,
        [Description("langGerman")] German,
        [Description("langItalian")] Italian,
        [Description("langJapanese")] Japanese,
        [Description("langJapaneseVert")] JapaneseVert,
        [Description("langKorean")] Korean,
        [Description("langKoreanVert")] KoreanVert,
        [Description("langPolish")] Polish,
        [Description("langPortugeuse")] Portugeuse,
        [Description("langRussian")] Russian,
        [Description("langSpanish")] Spanish,
    }
}
