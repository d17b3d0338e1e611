/*
 * Describes one row of a results summary: a type, a category label, its count as display text, a
 * black or maroon brush, and a note. The constructor sets every value once, keeping the raw count
 * in a private integer that drives AreAnyEntriesPresent while the two count strings serve display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PsfTooling.UserControlComponents
{
    public class EverythingResults
    {
        public EverythingTypes Type { get; set; }

        public string Category { get; set; }

        public string NumberItemsFound { get; set; }

        public string NumberItemsCurrent { get; set; }

        // Black by default, maroon for errors
        public SolidColorBrush UseColor { get; set; }

        public bool AlwaysShow { get; set; }

        public bool AreAnyEntriesPresent
        {
            get
            {
                // A positive count or AlwaysShow gives true; a count of 0 or below with AlwaysShow
                // false gives false.
                if (Number > 0)
                    return true;
                else if (AlwaysShow)
                    return true;
                else 
                    return false;
            }
        }
        /// <summary>
        /// Set only by the constructor, so later changes to the count strings do not change
        /// AreAnyEntriesPresent.
        /// </summary>
        int Number;

        public string Advisory { get; set; } = "";

        public EverythingResults(EverythingTypes type, string category, int number, bool isError, bool alwaysView, string notes)
        {
            Type = type;
            Category = category;
            Number = number;
            // Both strings start as the same text, so a count of 3 gives "3" for each.
            NumberItemsFound = NumberItemsCurrent = number.ToString();
            if (isError)
                UseColor = new SolidColorBrush(Colors.Maroon);
            else
                UseColor = new SolidColorBrush(Colors.Black);
            AlwaysShow = alwaysView;
            Advisory = notes;
        }
    }
}
