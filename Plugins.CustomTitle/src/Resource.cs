/*
 * Holds the default text of the custom title rules file. Every line starts with #, so the file
 * explains the five ';'-separated fields and shows an example but defines no active rule.
 */
using System;

namespace Plugins.CustomTitle
{
    public static class Resource
    {
        /// <summary>
        /// The rules file written where none is: it explains the line format and holds no active
        /// rule.
        /// </summary>
        public static readonly string DefaultRules = string.Join(Environment.NewLine,
            "# Custom title rules: one rule a line, fields separated by ';'",
            "# process;groupPattern;namePattern;nameReplacement;groupReplacement",
            "#   process           process name, as the tracker reports it (case does not matter)",
            "#   groupPattern      regular expression matched against the window title; the document group",
            "#                     is its first non-empty capture group",
            "#   namePattern       optional; the document name, found the same way; without it the name is the group",
            "#   nameReplacement   optional; with it the name is the title with namePattern's match replaced by it ($1...)",
            "#   groupReplacement  optional; the same for the group and groupPattern",
            "# A rule whose pattern does not match the title is passed over. Lines starting with # are comments.",
            "# Example (remove the # to use it):",
            "# notepad;^(.*) - Notepad$",
            "");
    }
}
