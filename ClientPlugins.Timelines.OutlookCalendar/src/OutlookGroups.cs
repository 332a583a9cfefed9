using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>
    /// List of groups built from the client's categories, plus one default group that stands in for
    /// anything without a matching category.
    /// </summary>
    public class OutlookGroups : List<Group>
    {
        Group defaultGroup;

        public Group DefaultGroup => defaultGroup;

        /// <summary>
        /// Replaces the previous default group in the list, so the list holds at most one default
        /// group at a time. Passing null makes GetGroup throw afterwards.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(this.defaultGroup))
            {
                Remove(this.defaultGroup);
            }

            this.defaultGroup = defaultGroup;
            Add(this.defaultGroup);
        }

        /// <summary>
        /// Maps the client's category color index to a timeline color. Only indices 0 to 25 are
        /// accepted; any other value throws.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0:
                    return ColorHelper.RgbValuesToColor(213, 50, 65); // Red Category - HMAC #2
                case 1:
                    return ColorHelper.RgbValuesToColor(255, 117, 0); // Orange Category - Citris #1
                case 2:
                    return ColorHelper.RgbValuesToColor(255, 163, 0); // Peach Category - Western Sun Orange #1
                case 3:
                    return ColorHelper.RgbValuesToColor(255, 207, 0); // Gold Category - Electron Yellow #1
                case 4:
                    return ColorHelper.RgbValuesToColor(117, 176, 59); // Green Category - Gadget-green #2
                case 5:
                    return ColorHelper.RgbValuesToColor(34, 157, 39); // Sage Category - Green Haze #1
                case 6:
                    return ColorHelper.RgbValuesToColor(33, 184, 204); // Teal Category - Cyan Process #2
                case 7:
                    return ColorHelper.RgbValuesToColor(17, 51, 206); // Teal Category - Blueberry #2
                case 8:
                    return ColorHelper.RgbValuesToColor(111, 55, 191); // Purple Category - Indigo #1
                case 9:
                    return ColorHelper.RgbValuesToColor(167, 117, 213); // Burgundy Category - Plum Purple #2
                case 10:
                    return ColorHelper.RgbValuesToColor(175, 127, 107); // Bronze Category - Mai Tai #2
                case 11:
                    return ColorHelper.RgbValuesToColor(176, 175, 98); // Olive Category - Sand Dune #2
                case 12:
                    return ColorHelper.RgbValuesToColor(65, 134, 244); // Maroon Category - Haley Blue #2
                case 13:
                    // Returned as a raw color value rather than built from RGB components.
                    return 10000000; // White Category - Dark Gray #1
                case 14:
                    return 16448250; // Steel Category - Steel Gray #1
                case 15:
                    return ColorHelper.RgbValuesToColor(108, 108, 108); // Langerie Category - Gray #2
                case 16:
                    return ColorHelper.RgbValuesToColor(53, 126, 179); // Cranberry - Pale Blue #3
                case 17:
                    return ColorHelper.RgbValuesToColor(65, 151, 211); // Silver Category - Blue Guy #2
                case 18:
                    return ColorHelper.RgbValuesToColor(30, 73, 149); // Lavender Category - Lapis Blue #2
                case 19:
                    return ColorHelper.RgbValuesToColor(64, 133, 158);  // Wasabi Category - Havelock Blue #3
                case 20:
                    return ColorHelper.RgbValuesToColor(121, 80, 210); // Mocha Category - Purple Plum #1
                case 21:
                    return ColorHelper.RgbValuesToColor(140, 79, 175); // Beet Category - Violet #2
                case 22:
                    return ColorHelper.RgbValuesToColor(199, 117, 180); // Fuchsia Category - Cerise #2
                case 23:
                    return ColorHelper.RgbValuesToColor(175, 176, 174); // Black Category - Roman Silver #1
                case 24:
                    return ColorHelper.RgbValuesToColor(179, 159, 122); // Charcoal Category - Coriander #3
                case 25:
                    return ColorHelper.RgbValuesToColor(204, 203, 138); // Powder Blue Category - Tacha #3
                default:
                    // The exception names no parameter: this text is taken as the parameter name,
                    // not as the message.
                    throw new ArgumentOutOfRangeException("outlookColor is out of defined range");
            }
        }

        /// <summary>
        /// Picks a group by the first entry of a semicolon-separated category list. For example,
        /// "Travel; Sales" looks up "Travel". Null or empty text, or a name with no exact match,
        /// gives the default group.
        /// </summary>
        public Group GetGroup(string categories)
        {
            if (DefaultGroup == null)
            {
                // Callers must call SetDefaultGroup first.
                throw new Exception("default group is null");
            }

            if (string.IsNullOrEmpty(categories))
            {
                return DefaultGroup;
            }

            string firstCategory = categories.Split(';').First().Trim();
            // Matching is case-sensitive and exact after trimming.
            Group group = this.FirstOrDefault(g => g.DisplayName == firstCategory);

            if (group == null)
            {
                group = DefaultGroup;
            }

            return group;
        }
    }
}
