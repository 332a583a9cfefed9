namespace Plugins.CustomTitle
{
    public static class Constants
    {
        /// <summary>Rules shipped beside the plug-in's assembly.</summary>
        public const string CommonRulesFileName = "CommonRules.txt";

        /// <summary>The user's own rules, in the plug-in's content folder.</summary>
        public const string LocalRulesFileName = "CustomRules.txt";

        public const string CommentStart = "#";

        public const string DocumentTypeWindow = "Window title";
    }
}
