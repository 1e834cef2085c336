namespace NTDLS.Localization
{
    /// <summary>
    /// Decides which designer texts are worth translating.
    /// </summary>
    public static class Phrases
    {
        /// <summary>
        /// False for blank or whitespace-only text and for text without any letter, such as "0",
        /// "..." or "-"; true otherwise.
        /// </summary>
        public static bool IsTranslatable(string text) => text.Any(char.IsLetter);
    }
}
