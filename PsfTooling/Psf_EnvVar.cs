/*
 * Holds one environment variable's name, value and read-only setting as strings. It shows "System"
 * or "User" based on WasSystem and hides the entry once it has been processed into the action
 * list.
 */
using System;
using System.Windows;

namespace PsfTooling
{
    public class Psf_EnvVar
    {
        public string VariableName { get; set; }
        /// <summary>
        /// Stored as text, and no value is checked here.
        /// </summary>
        public string UseJsonReadOnly { get; set; }
        public string VariableValue { get; set; }

        public Visibility IsNotProcessedIntoActionVisibility
        {
            get
            {
                if (!IsProcessedIntoActionList) return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Boolean WasSystem { get; set; } = false;
        public bool IsProcessedIntoActionList { get; set; }= false;

        public string DisplayType
        {
            get
            {
                if (WasSystem)
                {
                    return "System";
                }else
                {
                    return "User";
                }
            }
        }
    }
}
