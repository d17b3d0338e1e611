/*
 * Holds the editable list of registry legacy fixup rows behind a WPF user control. Each
 * RegLegacyItem is one row: a type, hive, pattern and access, plus caption dictionaries for the
 * row's combo boxes. UCForRegLegacy owns one List of rows and binds it as FilterList's
 * ItemsSource. A plain List raises no change notifications, so each add or clear is followed by a
 * refresh of the collection's default view. Pattern edits are checked as regular expressions, and
 * the text box is restyled to match the result.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PsfJson;


namespace PsfTooling.UserControlComponents
{
    public class RegLegacyItem
    {
        private JConfig_FixupConfig_RegLegacyFixups_Types _type;
        private JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives _hive;
        private JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses _access;
        public JConfig_FixupConfig_RegLegacyFixups_Types type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
                if (_type == JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete)
                {
                    // Choosing FakeDelete forces access to NotAllowed, but switching back to
                    // ModifyKeyAccess leaves it there until the user picks an access again.
                    // RegLegacyItem has no change notification, so an Access combo box already on
                    // screen does not show this until the view is refreshed.
                    _access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.NotAllowed;
                }
            }
        }              
        public JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives hive {
            get
            {
                return _hive;
            }
            set
            {
                _hive = value;
            }
        }
        public string pattern { get; set; }
        public JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses access {
            get
            {
                return _access;
            }
            set
            {
                _access = value;
            }
        }

        /// <summary>
        /// Each row gets its own caption dictionaries, keyed by enum value with the display text as
        /// the value, and NotAllowed is shown as "Not applicable".
        /// </summary>
        public Dictionary<JConfig_FixupConfig_RegLegacyFixups_Types, string> TypeEnumsWithCaptions { get; } = new Dictionary<JConfig_FixupConfig_RegLegacyFixups_Types, string>
        {
            {JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess, "ModifyKeyAccess"},
            {JConfig_FixupConfig_RegLegacyFixups_Types.FakeDelete, "FakeDelete"},
        };

        public Dictionary<JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives, string> HiveEnumsWithCaptions { get; } = new Dictionary<JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives, string>
        {
            { JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKCU, "HKCU"},
            { JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKLM, "HKLM"},
        };
        public Dictionary<JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses, string> AccessEnumsWithCaptions { get; } = new Dictionary<JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses, string>
        {
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2RW, "Full2RW"},
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2R, "Full2R"},
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.Full2MaxAllowed, "Full2MaxAllowed"},
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.RW2R, "RW2R"},
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.RW2MaxAllowed, "RW2MaxAllowed"},
            {JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.NotAllowed, "Not applicable"},
        };
        /// <summary>
        /// New rows start as ModifyKeyAccess on HKCU with RW2MaxAllowed access and the pattern
        /// ".*", which matches any key path. Access is set after type, so if type were set to
        /// FakeDelete here, the later line would overwrite the NotAllowed that the type setter
        /// forces.
        /// </summary>
        public RegLegacyItem()
        {
            type = JConfig_FixupConfig_RegLegacyFixups_Types.ModifyKeyAccess;
            hive = JConfig_FixupConfig_RegLegacyFixups_Remediation_Hives.HKCU;
            pattern = ".*";
            access = JConfig_FixupConfig_RegLegacyFixups_Remediation_Accesses.RW2MaxAllowed;
        }
    }

    /// <summary>
    /// Interaction logic for UCForRegLegacy.xaml
    /// </summary>
    public partial class UCForRegLegacy : UserControl
    {
        /// <summary>
        /// Replacing the list through this setter does not rebind FilterList, which keeps showing
        /// the old list until an add or clear reassigns ItemsSource.
        /// </summary>
        public List<RegLegacyItem> ConfigItems { get { return _ConfigItems; } set { _ConfigItems = value; } }

        private List<RegLegacyItem> _ConfigItems = new List<RegLegacyItem>();
        public UCForRegLegacy()
        {
            InitializeComponent();
            // FilterList is bound to this same list instance, so changes made later through
            // _ConfigItems appear only after ViewRefresh.
            FilterList.ItemsSource = ConfigItems;
        }
        private void AddFilterButton_Click(object sender, RoutedEventArgs e)
        {
            _ConfigItems.Add(new RegLegacyItem());
            FilterList.ItemsSource = ConfigItems;
            // Selects the row just added, which is the last one: after a third row is added, Count
            // is 3 and index 2 is selected.
            FilterList.SelectedIndex = _ConfigItems.Count - 1;
            ViewRefresh();
        }

        private void ClearAllFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Clear empties the same instance the view already wraps, so the refresh below is what
            // removes the rows from the screen.
            _ConfigItems.Clear();
            FilterList.ItemsSource = ConfigItems;
            ViewRefresh();
            UpdateLayout();
        }
        public void ViewRefresh()
        {
            // GetDefaultView returns the shared view for this collection, the same one FilterList
            // displays, so calling Refresh re-reads the list into the control.
            var view = CollectionViewSource.GetDefaultView(ConfigItems);
            if (view != null)
                view.Refresh();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler must be attached only to TextBox controls, because c is used without a
            // null check.
            var c = sender as TextBox;
            // The check runs on every keystroke and only changes the text box's look, while the
            // typed pattern is still stored in the row.
            if (Statics.IsValidRegEx(c.Text))
            {
                Statics.SetUI_GoodRegEx(c);
            }
            else
            {
                Statics.SetUI_BadRegEx(c);
            }
        }
    }
}
