/*
 * Holds static lookup data for cup names: a list of names in lowercase hyphenated form, a mapping
 * from those names to a CupSize, and a helper that strips spaces and hyphens and lowercases a
 * name. determineCupSize matches whole names after lowercasing only.
 */
using System;
using System.Collections.Generic;

public class TrackerToPlaylistName
{
    public enum CupSize
    {
        SMALL, MEDIUM, LARGE
    }

    /// <summary>
    /// Removes spaces and hyphens and lowercases, e.g. "LorreVexCup - Saddle Up" becomes
    /// "mcdcupsaddleup".
    /// </summary>
    private static string sanitizeName(string name)
    {
        name = name.Replace(" ", string.Empty);
        name = name.Replace("-", string.Empty);
        name = name.ToLower();

        return name;
    }

    /// <summary>
    /// Entries use the same hyphenated form as the cases in determineCupSize, except the last,
    /// which has no case there and so maps to MEDIUM.
    /// </summary>
    public static List<string> fullDynamicCups = new List<string>{"mcdcup-bestsummerever-eteinoubliable",
                             "mcdcup-bonfirebesties-feudecampentreamis",
                             "mcdcup-bustinmoves-dansetavie",
                             "mcdcup-cheerstosummer-vivelete",
                             "mcdcup-drivingthru-enpassantparla",
                             "mcdcup-hanginout-onflane",
                             "mcdcup-justcruisin-baladeenvoiture",
                             "mcdcup-lakebound-onmonteaulac",
                             "mcdcup-ontheroad-caroule",
                             "mcdcup-raiseacup-levetonverre",
                             "mcdcup-sharesies-tounesapartager",
                             "mcdcup-staycation-vacancesalamaison",
                             "mcdcup-summerbeats-rythmesdete",
                             "mcdcup-summerchillin-onrelaxeausoleil",
                             "mcdcup-summervacay-vacancesdete",
                             "mcdcup-saddleup-saddleup"
                            };

    public static CupSize determineCupSize(string cupName)
    {
        // Only letter case is normalized; spaces and hyphens must match exactly, so a name in the
        // form sanitizeName produces matches no case. A null name throws on ToLower.
        switch (cupName.ToLower())
        {
                case "mcdcup-bestsummerever-eteinoubliable": return CupSize.MEDIUM;

                case "mcdcup-bonfirebesties-feudecampentreamis": return CupSize.LARGE;

                case "mcdcup-bustinmoves-dansetavie": return CupSize.SMALL;

                case "mcdcup-cheerstosummer-vivelete": return CupSize.MEDIUM;

                case "mcdcup-drivingthru-enpassantparla": return CupSize.MEDIUM;

                case "mcdcup-hanginout-onflane": return CupSize.SMALL;

                case "mcdcup-justcruisin-baladeenvoiture": return CupSize.LARGE;

                case "mcdcup-lakebound-onmonteaulac": return CupSize.MEDIUM;

                case "mcdcup-ontheroad-caroule": return CupSize.MEDIUM;

                case "mcdcup-raiseacup-levetonverre": return CupSize.MEDIUM;

                case "mcdcup-sharesies-tounesapartager": return CupSize.MEDIUM;

                case "mcdcup-staycation-vacancesalamaison": return CupSize.LARGE;

                case "mcdcup-summerbeats-rythmesdete": return CupSize.MEDIUM;

                case "mcdcup-summerchillin-onrelaxeausoleil": return CupSize.MEDIUM;

                case "mcdcup-summervacay-vacancesdete": return CupSize.LARGE;

                // Unknown names fall back to MEDIUM, the size 9 of the 15 listed cases also
                // return, so the result cannot tell an unknown name from a medium cup.
                default: return CupSize.MEDIUM;

        }
    }
}
