using System.ComponentModel;

namespace TransformText
{
    public enum SectionType
    {
        Case,
        Cleanup,
        Other
    }

    /// <summary>
    /// Each Description holds a key into Strings, not display text, and must match a Strings
    /// property. Names are logged through TransformAction.ToString(), so renaming one changes
    /// logged values.
    /// </summary>
    public enum TransformFunction
    {
        [Description("descCapitalizeCase")]
        CapitalizedCase,

        [Description("descTitleCase")]
        TitleCase,

        [Description("descUpperCase")]
        UpperCase,

        [Description("descLowerCase")]
        LowerCase,

        [Description("descSentenceCase")]
        SentenceCase,

        [Description("descCamelCase")]
        CamelCase,

        [Description("descCamelCaseLowCase")]
        CamelCaseLowCase,

        [Description("descSnakeCase")]
        SnakeCase,

        [Description("descKebabCase")]
        KebabCase,

        [Description("descRandomCase")]
        RandomCase,

        [Description("descRemoveEmptyLines")]
        RemoveEmptyLines,

        [Description("descRemoveDuplicateLines")]
        RemoveDuplicateLines,

        [Description("descReverse")]
        Reverse,

        [Description("descURLEncoded")]
        URLEncoded,

        [Description("descUpsideDown")]
        UpsideDown
    }
}
