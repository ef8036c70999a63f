namespace IxvaLin.Core.Data
{
    /// <summary>
    /// The languages the app offers; the names are those of the language tables (Resources/lang/&lt;name&gt;).
    /// </summary>
    public enum Language
    {
        English,
        ChineseSimplified,
        ChineseTraditional,
        Korean
    }
}
