namespace sidekick.Core
{
    /// <summary>
    /// Language codes in the form the program stores ("en-US", "ko-KR").
    /// </summary>
    public static class LocalizationLanguage
    {
        public const string Portuguese = "pt-BR";
    }
}
