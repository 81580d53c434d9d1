namespace ToolboxCommon
{
    /// <summary>
    /// Fills the placeholders of a resource text: %TOOLNAME% with the running tool's name,
    /// %PRODUCT% with the toolbox's name, and %1, %2, … with the given values.
    /// </summary>
    public static class StringSubsitution
    {
        public const string ProductName = "Toolbox";

        public static string ReplaceParams(this string text, params string[] values)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            string result = text.Replace("%TOOLNAME%", Utils.getCurrentToolName()).Replace("%PRODUCT%", ProductName);
            // From the highest number down, so that %1 does not eat the start of %10.
            for (int i = values?.Length ?? 0; i > 0; i--)
                result = result.Replace("%" + i, values[i - 1]);
            return result;
        }
    }
}
