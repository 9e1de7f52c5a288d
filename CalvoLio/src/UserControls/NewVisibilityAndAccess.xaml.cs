/*
 * Lets the user choose visibility and access for a new item under a parent node, and shows the
 * password or grant fields that match the choice. Setting ParentNode picks the starting visibility
 * from Defaults or the parent's privacy. It then runs the selection handlers so the string
 * properties and panel visibility agree with the combo boxes. Each stored value is the Name of the
 * selected ComboBoxItem. A parent folder secured by password forces the Password access choice and
 * hides the password input.
 */
using System.Windows;
using System.Windows.Controls;
using CalvoLio.Data;
using CalvoLio.Library.Data;
using CalvoLio.UserControls;
using CalvoLio.Properties;

namespace CalvoLio.UserControls {
    public partial class NewVisibilityAndAccess : UserControl {
        SmugNode _parentNode;
        public string AccessPassword { get; set; }
        public string AccessPasswordHint { get; set; }
        public string AccessGrants { get; set; }
        public string VisibilityValue { get; set; }
        public string AccessValue { get; set; }
        /// <summary>
        /// When null, or its Privacy is null, the starting visibility comes only from the parent
        /// node.
        /// </summary>
        public SmugAlbum Defaults { get; set; } = null;

        public SmugNode ParentNode {
            set {
                _parentNode = value;
                // Defaults apply only when the parent is not Private. For example, parent
                // "Unlisted" with Defaults.Privacy "Public" gives index 0, while a "Private"
                // parent gives index 2 whatever Defaults holds. Any Defaults privacy other than
                // Public or Unlisted also gives index 2.
                if (_parentNode.Privacy != "Private" && Defaults != null && Defaults.Privacy != null) {
                    if (Defaults.Privacy == "Public") {
                        VisibilityValues.SelectedIndex = 0;
                    } else if (Defaults.Privacy == "Unlisted") {
                        VisibilityValues.SelectedIndex = 1;
                    } else {
                        VisibilityValues.SelectedIndex = 2;
                    }
                } else  {
                    // A SmugUser parent counts as Public whatever its Privacy string says.
                    if (_parentNode.Privacy == "Public" || _parentNode is SmugUser) {
                        VisibilityValues.SelectedIndex = 0;
                    } else if (_parentNode.Privacy == "Unlisted") {
                        VisibilityValues.SelectedIndex = 1;
                    } else {
                        VisibilityValues.SelectedIndex = 2;
                    }
                }

                var auth = Authorization.GetAuthorization();
                string username = auth?.Nickname;

                using (DatabaseContext context = new DatabaseContext()) {
                    SmugUser user = context.GetUser(username);
                }

                // Calls the handler directly so VisibilityValue and the panels are set from the
                // chosen item here, without relying on a change event.
                Visibility_SelectionChanged(VisibilityValues, null);

                if (_parentNode is SmugFolder) {
                    SmugFolder folder = (SmugFolder)_parentNode;
                    if (folder.SecurityType == "Password") {
                        // Index 1 is selected before RemoveAt(0), so after the removal the
                        // Password item moves to index 0 and stays selected.
                        AccessValues.SelectedIndex = 1;
			            ((ComboBoxItem)AccessValues.SelectedItem).Content = Properties.Resources.new_access_password_inherited;
                        Access_SelectionChanged(AccessValues, null);

                        // Remove 'None' since it can't be allowed... Password needs both Password and Hint
                        AccessValues.Items.RemoveAt(0);
                    }
                }
            }
        }

        public NewVisibilityAndAccess() {
            InitializeComponent();
            this.DataContext = this;
        }
        private void Visibility_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ComboBox comboBox = sender as ComboBox;
			VisibilityValue = ( (ComboBoxItem) comboBox.SelectedItem ).Name;
            // The panels can be null if this runs while InitializeComponent is still building the
            // tree.
            if(AccessPanel != null) {
                if(VisibilityValue == "Private") {
                    AccessPanel.Visibility = Visibility.Collapsed;
                    AccessPasswordPanel.Visibility = Visibility.Collapsed;
                    AccessGrantsPanel.Visibility = Visibility.Collapsed;
                } else {
                    AccessPanel.Visibility = Visibility.Visible;
                    DisplayAccessFields();
                }
            }
		}
        private void Access_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			ComboBox comboBox = sender as ComboBox;
			AccessValue = ( (ComboBoxItem) comboBox.SelectedItem ).Name;

            DisplayAccessFields();
        }
        public void DisplayAccessFields() {
            if(AccessPasswordPanel != null) {
                // A null AccessValue matches no branch, and the panels are left as they are.
                if(AccessValue == "None") {
                    AccessPasswordPanel.Visibility = Visibility.Collapsed;
                    AccessGrantsPanel.Visibility = Visibility.Collapsed;
                } else if(AccessValue == "Password") {
                    // An inherited folder password needs no new input, so only the Password choice
                    // remains and its field stays hidden.
                    if(_parentNode is SmugFolder && ((SmugFolder)_parentNode).SecurityType == "Password") {
                        AccessPasswordPanel.Visibility = Visibility.Collapsed;
                    } else {
                        AccessPasswordPanel.Visibility = Visibility.Visible;
                    }
                    AccessGrantsPanel.Visibility = Visibility.Collapsed;
                } else if(AccessValue == "GrantAccess") {
                    AccessPasswordPanel.Visibility = Visibility.Collapsed;
                    AccessGrantsPanel.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
