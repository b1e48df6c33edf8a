/*
 * WPF page code-behind that shows the application's users in a list view and lets an admin add,
 * edit, archive, restore, enable or disable them. The constructor opens the shared database, loads
 * users into the static Models.Collections.OCAppUsers collection and binds the list to it. A
 * right-click builds a context menu for the row under the pointer, and the menu items, buttons and
 * Delete/Enter keys all lead to the same handlers. Each handler resolves the target user from the
 * sender and checks the admin level. Archive, restore, enable and disable then ask for
 * confirmation and write to the database, the in-memory collection and the audit log, in that
 * order. Header clicks sort the list, and resizing rescales the columns in proportion.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using soldaNix.Classes;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using GridView = System.Windows.Controls.GridView;
using GridViewColumn = System.Windows.Controls.GridViewColumn;
using GridViewColumnHeader = System.Windows.Controls.GridViewColumnHeader;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using ListView = System.Windows.Controls.ListView;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageDialog = soldaNix.Dialog.MessageDialog;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

// ReSharper disable HeapView.CanAvoidClosure
// ReSharper disable HeapView.ClosureAllocation

namespace soldaNix.Pages
{
    /// <summary>
    /// Interaction logic for AppUsers.xaml
    /// </summary>
    public partial class AppUsers : System.Windows.Controls.Page
    {
        /// <summary>
        /// Connection taken from the database singleton in the constructor, after DBConnect has
        /// run.
        /// </summary>
        public SQLite.SQLiteConnection beldalixDBConn;
        /// <summary>
        /// Shared database instance; every write and audit record in this page goes through it.
        /// </summary>
        private Classes.Database beldalixDB = Classes.Database.GetInstance();
        public AppUsers()
        {
            // Must run before appUserListView is touched, because the named controls only exist
            // after the XAML is loaded.
            InitializeComponent();
            // Connect before asking for the connection singleton below.
            beldalixDB.DBConnect();
            beldalixDBConn = beldalixDB.GetConnectionSingleton();

            // false leaves archived users out, the same as UpdateAppUserList does when the archive
            // checkbox is unchecked.
            Models.Collections.GetAppUsersFromDB(false);
            // Both the items source and the data context point at the same shared collection, so
            // changes made through Models.Collections show up in the list.
            appUserListView.ItemsSource = Models.Collections.OCAppUsers;
            appUserListView.DataContext = Models.Collections.OCAppUsers;
        }

        /// <summary>
        /// A new context menu is built on every right-button press and replaces the list view's
        /// ContextMenu. When the pointer is not over a row, nothing is assigned and the last menu
        /// built stays attached.
        /// </summary>
        private void AppUserListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Found an item was clicked on
            var firstItem = GetAppUserListViewItemUnderMouse();
            if (firstItem is not null)
            {
                ContextMenu rightClickMenu = new ContextMenu();

                // DataContext is type-checked but Content is cast; for rows generated from
                // ItemsSource, both hold the same AppUsers object.
                if (firstItem.DataContext is Models.AppUsers)
                {
                    Models.AppUsers item = firstItem.Content as Models.AppUsers;

                    if (item is not null)
                    {
                        rightClickMenu.Items.Add(Models.ViewHelpers.CreateMenuItemFA(Classes.Localisation.GetResourceString("EditUser..."), AppUserEdit, "PencilAltSolid", null, true));
                        // The account named admin gets only Edit. Archive/restore and
                        // enable/disable are never offered for it, and the handlers reject it as
                        // well.
                        if (item.AppUserName != "admin")
                        {
                            // 0 means not archived, so Archive is offered; any other value offers
                            // Restore.
                            if (item.AppUserArchived == 0)
                            {
                                rightClickMenu.Items.Add(Models.ViewHelpers.CreateMenuItemFA(Classes.Localisation.GetResourceString("ArchiveUser"), AppUserArchive, "ArchiveSolid", null, true));
                            }
                            else
                            {
                                rightClickMenu.Items.Add(Models.ViewHelpers.CreateMenuItemFA(Classes.Localisation.GetResourceString("RestoreUser"), AppUserRestore, "TrashRestoreSolid", null, true));
                            }
                            // Only the value 1 counts as disabled and offers Enable; every other
                            // value, including 0, offers Disable.
                            if (item.AppUserDisabled == 1)
                            {
                                rightClickMenu.Items.Add(Models.ViewHelpers.CreateMenuItemFA(Classes.Localisation.GetResourceString("EnableUser"), AppUserEnable, "UserCheckSolid", null, true));
                            }
                            else
                            {
                                rightClickMenu.Items.Add(Models.ViewHelpers.CreateMenuItemFA(Classes.Localisation.GetResourceString("DisableUser"), AppUserDisable, "UserSlashSolid", null, true));
                            }
                        }
                    }
                    // The menu text colour comes from an application-wide brush resource, and the
                    // cast requires it to be a SolidColorBrush.
                    rightClickMenu.Foreground = (SolidColorBrush)System.Windows.Application.Current.Resources["Button.Standard.BackColor"];
                    appUserListView.ContextMenu = rightClickMenu;
                }
            }
        }

        /// <summary>
        /// Disables the selected user. A Button supplies the user through its DataContext, while a
        /// ListView or MenuItem sender falls back to the list's SelectedItem, which
        /// ListViewItem_ContextMenuOpening sets on right-click.
        /// </summary>
        private void AppUserDisable(object sender, RoutedEventArgs e)
        {
            // Users below admin level are turned away silently, with no message.
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var senderAsButton = sender as Button;
            var selectedAppUser = new Models.AppUsers();
            if (sender is Button)
                selectedAppUser = (senderAsButton.DataContext as Models.AppUsers);
            if (sender is ListView || sender is System.Windows.Controls.MenuItem)
                selectedAppUser = appUserListView.SelectedItem as Models.AppUsers;

            if (selectedAppUser is not null)
            {
                // The admin account is recognised by name only, and it gets a warning instead of
                // the confirmation.
                if (selectedAppUser.AppUserName == "admin")
                {
                    var dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("AdminUserCannotBeDisabled"), MessageBoxButton.OK);
                    dialog.ShowDialog();
                    return;
                }
                var msg = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("DisableUserConfirm"), MessageBoxButton.YesNo);
                msg.ShowDialog();
                // DialogResult is nullable, so only an explicit true proceeds; No or closing the
                // dialog does nothing.
                if (msg.DialogResult == true)
                {
                    try
                    {
                        // The database is updated first. If it throws, the collection update and
                        // audit record are skipped and only the error dialog with the exception
                        // message appears.
                        beldalixDB.DisableAppUser(selectedAppUser.AppUserID);
                        Models.Collections.DisableAppUser(selectedAppUser.AppUserID);
                        beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, Localisation.GetResourceString("User"), Localisation.GetResourceString("Disabled"), "Enabled", "Disabled");
                    }
                    catch (Exception ex)
                    {
                        var error = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("ErrorDisablingUser") + ": " + ex.Message, MessageBoxButton.OK);
                        error.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of AppUserDisable that re-enables a user. The sender is resolved the same way,
        /// but an admin target returns silently instead of warning.
        /// </summary>
        private void AppUserEnable(object sender, RoutedEventArgs e)
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var senderAsButton = sender as Button;
            var selectedAppUser = new Models.AppUsers();
            if (sender is Button)
                selectedAppUser = (senderAsButton.DataContext as Models.AppUsers);
            if (sender is ListView || sender is System.Windows.Controls.MenuItem)
                selectedAppUser = appUserListView.SelectedItem as Models.AppUsers;

            if (selectedAppUser is not null)
            {
                // if it is admin user just return, it cannot be enabled/disabled
                if (selectedAppUser.AppUserName == "admin")
                {
                    return;
                }
                var msg = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("EnableUserConfirm"), MessageBoxButton.YesNo);
                msg.ShowDialog();
                if (msg.DialogResult == true)
                {
                    try
                    {
                        beldalixDB.EnableAppUser(selectedAppUser.AppUserID);
                        Models.Collections.EnableAppUser(selectedAppUser.AppUserID);

                        // The audit values run from "Disabled" to "Enabled", the reverse of the
                        // pair written by AppUserDisable.
                        beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, Localisation.GetResourceString("User"), Localisation.GetResourceString("Disabled"), "Disabled", "Enabled");
                    }
                    catch (Exception ex)
                    {
                        var error = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("ErrorEnablingUser") + ": " + ex.Message, MessageBoxButton.OK);
                        error.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Archives the selected user. It is reached from the context menu,
        /// AppUserListViewArchiveUser and the Delete key, and the list's SelectedItem decides the
        /// target for all but Button senders.
        /// </summary>
        private void AppUserArchive(object sender, RoutedEventArgs e)
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var senderAsButton = sender as Button;
            var selectedAppUser = new Models.AppUsers();
            if (sender is Button)
                selectedAppUser = (senderAsButton.DataContext as Models.AppUsers);
            if (sender is ListView || sender is System.Windows.Controls.MenuItem)
                selectedAppUser = appUserListView.SelectedItem as Models.AppUsers;

            if (selectedAppUser is not null)
            {
                // if it is admin user just return, it cannot be archived
                if (selectedAppUser.AppUserName == "admin")
                {
                    var dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("AdminUserCannotBeArchived"), MessageBoxButton.OK);
                    dialog.ShowDialog();
                    return;
                }
                var msg = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("ArchiveAppUserConfirm"), MessageBoxButton.YesNo);
                msg.ShowDialog();
                if (msg.DialogResult == true)
                {
                    try
                    {
                        beldalixDB.ArchiveAppUser(selectedAppUser.AppUserID);
                        Models.Collections.ArchiveAppUser(selectedAppUser.AppUserID);

                        // Archive audit records store the user name, unlike the enable/disable
                        // records.
                        beldalixDB.AddAuditLogRecord_Archive(Globals.AuditLogItems.AppUsers, 0, selectedAppUser.AppUserName);
                    }
                    catch (Exception ex)
                    {
                        var error = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("ErrorArchivingUser") + ": " + ex.Message, MessageBoxButton.OK);
                        error.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Restores an archived user, following the same sequence as archiving: confirm, then
        /// database, then collection, then audit.
        /// </summary>
        private void AppUserRestore(object sender, RoutedEventArgs e)
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var senderAsButton = sender as Button;
            var selectedAppUser = new Models.AppUsers();
            if (sender is Button)
                selectedAppUser = (senderAsButton.DataContext as Models.AppUsers);
            if (sender is ListView || sender is System.Windows.Controls.MenuItem)
                selectedAppUser = appUserListView.SelectedItem as Models.AppUsers;

            if (selectedAppUser is not null)
            {
                // if it is admin user just return, it cannot be archived
                if (selectedAppUser.AppUserName == "admin")
                {
                    // An admin target gets the same "cannot be archived" message used by
                    // AppUserArchive.
                    var dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("AdminUserCannotBeArchived"), MessageBoxButton.OK);
                    dialog.ShowDialog();
                    return;
                }
                // A question mark is appended to the localised confirmation text here.
                var msg = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("RestoreUserConfirm") + "?", MessageBoxButton.YesNo);
                msg.ShowDialog();
                if (msg.DialogResult == true)
                {
                    try
                    {
                        beldalixDB.RestoreAppUser(selectedAppUser.AppUserID);
                        Models.Collections.RestoreAppUser(selectedAppUser.AppUserID);
                        beldalixDB.AddAuditLogRecord_Restore(Globals.AuditLogItems.AppUsers, 0, selectedAppUser.AppUserName);
                    }
                    catch (Exception ex)
                    {
                        var error = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("ErrorActivatingUser") + ": " + ex.Message, MessageBoxButton.OK);
                        error.ShowDialog();
                    }
                }
            }


        }

        /// <summary>
        /// Hit-tests at the current mouse position and walks up the visual tree until it meets a
        /// ListViewItem. It returns null over headers or empty space, or when the hit element is
        /// not a Visual.
        /// </summary>
        private ListViewItem GetAppUserListViewItemUnderMouse()
        {
            System.Windows.Point pt = Mouse.GetPosition(appUserListView);
            var element = appUserListView.InputHitTest(pt) as System.Windows.Media.Visual;

            while (element is not null && element is not ListViewItem)
            {
                element = System.Windows.Media.VisualTreeHelper.GetParent(element) as System.Windows.Media.Visual;
            }

            return element as ListViewItem;
        }

        /// <summary>
        /// Add button handler; all checks live in AppUserAdd.
        /// </summary>
        private void Btn_ClickAddUser(object sender, RoutedEventArgs e)
        {
            AppUserAdd();
        }

        /// <summary>
        /// Opens the user dialog with 0 as the ID. Unlike AppUserEdit, the list is not reloaded
        /// after the dialog closes.
        /// </summary>
        private void AppUserAdd()
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var dialog = new soldaNix.Dialog.AppUserDialog(0);
            dialog.ShowDialog();
        }

        /// <summary>
        /// ContainerFromElement confirms the double-click landed inside a row and not on a header
        /// or scrollbar. Because the sender is the ListView, AppUserEdit then uses SelectedItem.
        /// </summary>
        private void AppUserListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Found an item was clicked on
            if (ItemsControl.ContainerFromElement((ListView)sender, e.OriginalSource as DependencyObject) is ListViewItem)
            {
                AppUserEdit(sender, e);
            }
        }

        private void AppUserListViewEditItem(object sender, RoutedEventArgs e)
        {
            AppUserEdit(sender, e);
        }

        private void AppUserListViewArchiveUser(object sender, RoutedEventArgs e)
        {
            AppUserArchive(sender, e);
        }

        /// <summary>
        /// Opens the edit dialog for the resolved user. The user starts as null here, so any sender
        /// other than Button, ListView or MenuItem leaves nothing to edit.
        /// </summary>
        private void AppUserEdit(object sender, RoutedEventArgs e)
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Admin)) return;

            var senderAsButton = sender as Button;
            Models.AppUsers selectedAppUser = null;
            if (sender is Button)
                selectedAppUser = (senderAsButton.DataContext as Models.AppUsers);
            if (sender is ListView || sender is System.Windows.Controls.MenuItem)
                selectedAppUser = appUserListView.SelectedItem as Models.AppUsers;
            if (selectedAppUser is not null)
            {
                var editUserDialog = new Dialog.AppUserDialog(selectedAppUser.AppUserID);
                // The notes box is emptied before the dialog is shown.
                editUserDialog.txtUserNotes.Document.Blocks.Clear();
                editUserDialog.ShowDialog();
                // Reloads the list after the dialog closes, keeping the current show-archived
                // choice, so edits made in the dialog appear.
                ChkBoxShowArchivedUsers_Click(sender, e);
            }
        }

        /// <summary>
        /// The Padding header is the filler area to the right of the last column and does not sort.
        /// Headers whose content is not a plain string are ignored.
        /// </summary>
        private void AppUserViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            var listView = sender as ListView;

            if (headerClicked is null ||
                headerClicked.Role == GridViewColumnHeaderRole.Padding)
                return;
            var headerString = headerClicked.Column.Header as string;
            if (headerString == null)
                return;
            else
                Sort(headerString, listView);
        }

        /// <summary>
        /// Sorts the bound collection's default view on one property. The "Username" header maps to
        /// the AppUserName property, and any other header text is used as the property name as it
        /// is.
        /// </summary>
        private void Sort(string sortBy, ListView listToSort)
        {
            var colView = CollectionViewSource.GetDefaultView(listToSort.ItemsSource);
            var listViewName = listToSort.Name;
            var sortDir = ListSortDirection.Ascending;
            if (sortBy == "Username") sortBy = "AppUserName";
            if (sortBy == "Notes") sortBy = "Notes";

            // Clicking the column that is already sorted flips the direction: Ascending (0)
            // becomes (0+1)%2 = 1, Descending, and Descending (1) becomes (1+1)%2 = 0, Ascending.
            // A different column always starts ascending.
            if (colView.SortDescriptions.Count > 0)
                if (colView.SortDescriptions[0].PropertyName == sortBy)
                    sortDir = (ListSortDirection)(((int)colView.SortDescriptions[0].Direction + 1) % 2);
            // Clearing first keeps a single sort key, so earlier columns do not act as
            // tie-breakers.
            colView.SortDescriptions.Clear();
            colView.SortDescriptions.Add(new SortDescription(sortBy, sortDir));
        }

        /// <summary>
        /// Selects the row being right-clicked so the menu handlers, which read SelectedItem for
        /// MenuItem senders, act on that row and not on an earlier selection.
        /// </summary>
        private void ListViewItem_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            var lvitem = sender as ListViewItem;
            if (lvitem is not null)
            {
                if (lvitem.DataContext is not null)
                {
                    appUserListView.SelectedItem = lvitem.DataContext;
                }
            }
        }

        /// <summary>
        /// Rescales every column to the same share of the available width it had before. Example:
        /// columns of 100 and 300 total 400; with an ActualWidth of 817 and a 17-pixel scrollbar,
        /// width is 800, so they become 25% → 200 and 75% → 600.
        /// </summary>
        private void ListViewSizeChangedAutoStretch(object sender, SizeChangedEventArgs e)
        {
            //if lvUsers listview is null just get out
            var lvUsers = sender as ListView;
            if (lvUsers == null) return;

            //if gdView is null just get out
            var gdView = lvUsers.View as GridView;
            if (gdView == null) return;

            //Calculate possible width of columns based on width of list
            var width = lvUsers.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            //set colums widths to a uniform percentage of the ListView size
            //alternatively you could set it to "Auto" on last use, should autofill the space

            if (gdView.Columns.Count == 0)
                return; // Fix - list view columns have not been generated when firing resize event
            // The total is summed before any width changes, so every column's percentage uses the
            // old widths.
            double gridTotalWidth = 0;
            foreach (GridViewColumn column in gdView.Columns)
                gridTotalWidth += column.Width;
            foreach (GridViewColumn column in gdView.Columns)
            {
                var columnPercent = column.Width / gridTotalWidth * 100;
                var newWidth = width / 100 * columnPercent;
                column.Width = newWidth;
            }
        }

        /// <summary>
        /// The sender here is the list view, so both handlers act on its SelectedItem. KeyEventArgs
        /// derives from RoutedEventArgs, which lets it be passed straight through.
        /// </summary>
        private void appUserListView_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete) // Delete
            {
                AppUserArchive(sender, e);
            }

            if (e.Key == Key.Enter) // Enter
            {
                AppUserEdit(sender, e);
            }
        }

        private void ChkBoxShowArchivedUsers_Click(object sender, RoutedEventArgs e)
        {
            UpdateAppUserList();
        }

        /// <summary>
        /// Reloads users from the database, including archived ones only when the checkbox is
        /// explicitly checked; an unchecked or indeterminate state loads non-archived users.
        /// </summary>
        private void UpdateAppUserList()
        {
            //Archived checkbox checked
            if (ChkBoxShowArchivedUsers.IsChecked == true)
            {
                //Update list to include archived users
                Models.Collections.GetAppUsersFromDB(true);
            }
            else
            {
                //Update list to not include archived users
                Models.Collections.GetAppUsersFromDB(false);
            }
            // Rebinding after the reload keeps the list pointing at whatever OCAppUsers holds now.
            appUserListView.ItemsSource = Models.Collections.OCAppUsers;
            appUserListView.DataContext = Models.Collections.OCAppUsers;
        }
    }

}
