using System.Text.RegularExpressions;

namespace Tanks2Engine.Extensions
{
    /// <summary>
    /// Masks swear words in chat text with asterisks of the same length, in any letter case.
    /// </summary>
    public static class ProfanityFilter
    {
        /// <summary>
        /// Stems are masked with any ending ("fucking"); words only when whole, so "assess" and
        /// "cocktail" stay.
        /// </summary>
        private static readonly string[] Stems = { "fuck", "motherfuck", "shit", "bitch", "cunt", "asshole", "wank" };
        private static readonly string[] Words = { "ass", "arse", "bastard", "bastards", "cock", "cocks", "dick", "dicks", "dickhead", "piss", "pissed", "prick", "slut", "sluts", "twat", "whore", "whores" };

        private static readonly Regex Profanity = new Regex(
            @"\b((" + string.Join("|", Stems) + @")\w*|(" + string.Join("|", Words) + @"))\b",
            RegexOptions.IgnoreCase);

        public static string RemoveProfanity(string text)
        {
            return Profanity.Replace(text, m => new string('*', m.Length));
        }
    }
}
