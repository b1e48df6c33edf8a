/*
 * Shows two paged, filterable and sortable grids over the application's SQLite database: the
 * system audit log and the user login attempts. Each tab works the same way: a filter, sort or
 * navigation handler updates the tab's page and sort fields, then calls its LoadData method.
 * LoadData calls FetchData, which builds a sqlite-net query from the date pickers and combo boxes,
 * reads every match into memory, records the total and returns one page. LoadData then binds that
 * page and recomputes the page count and label. The CSV exports reuse FetchData with page 1 and
 * the last total as the page size, and only run for admin sessions.
 */
using soldaNix.Classes;
using soldaNix.Dialog;
using Microsoft.Win32;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static soldaNix.Classes.Globals;
using static soldaNix.Classes.GlobalConverters;
using static soldaNix.Properties.Settings;

namespace soldaNix.Pages
{
    /// <summary>
    /// Interaction logic for AppLogs.xaml
    /// </summary>
    public partial class AppLogs : Page
    {
        /// <summary>
        /// Rows per audit grid page. It is used both to cut the page in AuditTabListLoadData and to
        /// turn totalAuditItems into totalAuditPages.
        /// </summary>
        const int AuditRecordsPerPage = 100;

        /// <summary>
        /// Opened in the constructor and read by every fetch, so no handler can run a query before
        /// the constructor has set it.
        /// </summary>
        public SQLiteConnection beldalixDBConn;
        
        // Audit Trail Interactivity Support
        int auditTabListCurrentPage = 1;
        /// <summary>
        /// Unpaged match count written by AuditTabListFetchData. totalAuditPages is derived from
        /// it, and Next and Last use totalAuditPages as their upper bound.
        /// </summary>
        int totalAuditItems;
        int totalAuditPages;
        int loginAttemptsTabListCurrentPage = 1;
        int totalLoginAttemptItems;
        int totalLoginAttemptPages;
        /// <summary>
        /// Each sort column string must equal a DataGrid column's SortMemberPath and a case in the
        /// matching fetch switch. A name with no case leaves the query unordered.
        /// </summary>
        string currentAuditSortColumn = "SystemLogTimeStamp";
        string currentLoginAttemptSortColumn = "AttemptTime";
        const int LoginRecordsPerPage = 100;
        ListSortDirection currentAuditSortDirection = ListSortDirection.Descending; // Default sort order
        ListSortDirection currentLoginSortDirection = ListSortDirection.Descending; // Default sort order
        /// <summary>
        /// Holds the full filtered and sorted result of the last login fetch, not just the shown
        /// page. It is replaced with a new collection on every fetch.
        /// </summary>
        public ObservableCollection<SystemLogUserLoginAttemptsTbl> LoginAttempts { get; set; }
        public ObservableCollection<SystemLogTbl> SystemLogs { get; set; }
        /// <summary>
        /// The field initializer runs before the constructor body, so the instance already exists
        /// when DBConnect is called below.
        /// </summary>
        Database beldalixDB = Database.GetInstance();
        /// <summary>
        /// Sets up the page by opening the connection, filling both user filter combo boxes with an
        /// "All" entry first, and loading page 1 of each grid.
        /// </summary>
        public AppLogs()
        {
            InitializeComponent();


            // The connection must be open before the SelectedIndex assignments below. Those raise
            // SelectionChanged, and the handlers query beldalixDBConn straight away.
            beldalixDB.DBConnect();
            beldalixDBConn = beldalixDB.GetConnectionSingleton();


            // Audit Trail Tab support. Pre-load results with default filters.
            var fieldAlluserAccounts = AuditTabListFetchUniqueUsers();
            // Blank usernames are excluded here. The audit user list built by
            // AuditTabListFetchUniqueUsers has no such condition.
            var fieldAllUserLogins = beldalixDBConn.Query<SystemLogUserLoginAttemptsTbl>("SELECT DISTINCT AppUserNameAttempt FROM SystemLogUserLoginAttempts WHERE AppUserNameAttempt!=''");
            // "All" goes at index 0, so SelectedIndex 0 means no user filter. The fetch methods
            // compare against the same localised string to skip filtering.
            fieldAllUserLogins.Insert(0, new SystemLogUserLoginAttemptsTbl { AppUserNameAttempt = Localisation.GetResourceString("All") });
            // The combo box holds plain strings, which is why the fetch and handler code reads
            // SelectedItem as string.
            LoginAttemptsCboUserFilter.ItemsSource = fieldAllUserLogins.Select(x => x.AppUserNameAttempt).ToList();
            LoginAttemptsCboUserFilter.SelectedIndex = 0;
            LoginAttemptsCboResultFilter.SelectedIndex = 0;
            AuditTabCboBoxUserFilter.ItemsSource = fieldAlluserAccounts;
            AuditTabCboBoxUserFilter.SelectedIndex = 0;
            // Called without a user filter, so the default empty string gives the same unfiltered
            // result as "All".
            AuditTabListLoadData(auditTabListCurrentPage);

            LoginAttemptsTabListLoadData(loginAttemptsTabListCurrentPage);


        }

        //Audit
        #region SystemLogTab
        private void AuditTabBtnClearFilters_Clicked(object sender, RoutedEventArgs e)
        {
            // Index 0 is the "All" entry inserted at load time, so this removes the user filter.
            // The cleared dates fall back to the full date range in the fetch.
            AuditTabCboBoxUserFilter.SelectedIndex = 0;
            AuditTabLogFromDate.SelectedDate = null;
            AuditTabLogToDate.SelectedDate = null;
            auditTabListCurrentPage = 1;
            AuditTabListLoadData(auditTabListCurrentPage);
        }
        /// <summary>
        /// Writes the whole filtered and sorted audit result, not just the visible page, to a CSV
        /// file the user picks. The timestamp uses the configured date format and time format
        /// joined by a space.
        /// </summary>
        private void AuditTabExportToCSV(object sender, RoutedEventArgs e)
        {
            string dateFormatBuild = Default.AppDateFormat;
            string timeFormatBuild = Default.AppTimeFormat;
            string outputFormatterStr = dateFormatBuild + " " + timeFormatBuild;

            // Non-admin sessions return here silently, before any data is read.
            if (!UserSession.HasRequiredLevel(UserLevels.Admin)) { return; }
            // Asking for page 1 with the last counted total as the page size returns every row of
            // that count in the current sort order. When the total is 0, Take(0) gives an empty
            // file with only the header.
            var allEntries = AuditTabListFetchData(1, totalAuditItems, currentAuditSortColumn, currentAuditSortDirection, AuditTabCboBoxUserFilter.SelectedItem as string);

            var csvData = new StringBuilder();

            csvData.AppendLine($"ID,{Localisation.GetResourceString("DateTime")},{Localisation.GetResourceString("User")},{Localisation.GetResourceString("UserID")},{Localisation.GetResourceString("Machine")},{Localisation.GetResourceString("Detail")},{Localisation.GetResourceString("ActionType")},{Localisation.GetResourceString("EntityType")},{Localisation.GetResourceString("RecordType")}");

            string cleanedString = "";
            foreach (var log in allEntries)
            {
                // Commas in the detail become periods. Typed text is written as a CSV field, so it
                // stays in one column.
                cleanedString = log.SystemLogDetail.Replace(",", ".");
                // ID, user ID and machine are written as they are. Only the user and detail text
                // go through CsvField.
                csvData.AppendLine($"{log.SystemLogID},{log.SystemLogTimeStamp.ToString(outputFormatterStr)},{CsvField(log.SystemLogUser)},{log.SystemLogUserID},{log.SystemLogMachine},{CsvField(cleanedString)},{GetOperationTypeStr(log.SystemLogActionType)},{GetEntityTypeStr(log.SystemLogEntityType)},{GetRecordTypeStr(log.SystemLogRecordType)}");
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"soldaNix_SysLog_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };

            // ShowDialog returns true only when the user confirms a file name. Cancel writes
            // nothing.
            if (saveFileDialog.ShowDialog() == true)
            {



                // Write the CSV data to the file
                File.WriteAllText(saveFileDialog.FileName, csvData.ToString());
                // A true result from the Yes/No dialog opens the saved file.
                if (new MessageDialog(Localisation.GetResourceString("Complete"), Localisation.GetResourceString("ToolTipExportComplete"), MessageBoxButton.YesNo).ShowDialog() == true)
                {
                    // UseShellExecute makes the shell open the .csv with its associated program,
                    // rather than trying to run the file itself.
                    Process.Start(new ProcessStartInfo(saveFileDialog.FileName)
                    {
                        UseShellExecute = true
                    });
                }
            }
        }
        /// <summary>
        /// Fetches one page, binds it and refreshes the "Page x of y" label. The page count is read
        /// only after the fetch, because the fetch sets totalAuditItems.
        /// </summary>
        private void AuditTabListLoadData(int pageNumber, string userFilter = "")
        {
            var logs = AuditTabListFetchData(pageNumber, AuditRecordsPerPage, currentAuditSortColumn, currentAuditSortDirection, userFilter);
            dataGridSystemLog.ItemsSource = logs;
            // Rounds up so a partial last page counts. For example, 250 rows give 250/100 = 2.5,
            // so 3 pages. With no rows the count is 0 and the label reads "Page 1 of 0".
            totalAuditPages = (int)Math.Ceiling((double)totalAuditItems / AuditRecordsPerPage);
            txtPageIndex.Text = $"{Localisation.GetResourceString("Page")} {auditTabListCurrentPage.ToString()} {Localisation.GetResourceString("Of")} {totalAuditPages.ToString()}";
        }
        /// <summary>
        /// Builds the audit query from the two date pickers, the user filter and the sort state,
        /// executes it in full, then returns one page of it.
        /// </summary>
        private IEnumerable<SystemLogTbl> AuditTabListFetchData(int pageNumber, int itemsPerPage, string sortColumn, ListSortDirection sortDirection, string userFilter)
        {
            DateTime? fromDate = AuditTabLogFromDate.SelectedDate;
            DateTime? toDate = AuditTabLogToDate.SelectedDate;


            // Set fromDate and toDate to the earliest and latest date if not set



            if (fromDate == null)
            {
                // With no From date the range starts at DateTime.MinValue.
                fromDate = DateTime.MinValue;
            }
            if (toDate == null)
            {
                // DateTime.MaxValue still works with the end-of-day arithmetic below: its date
                // part plus 23:59:59 stays inside the DateTime range.
                toDate = DateTime.MaxValue;
            }



            // Drops the time part, so the range starts at midnight of the chosen day.
            fromDate = fromDate.Value.Date.AddHours(0).AddMinutes(0).AddSeconds(0);
            // Extends the To date to 23:59:59 of that day, so picking the same day for From and To
            // shows that whole day's entries.
            toDate = toDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            var query = beldalixDBConn.Table<SystemLogTbl>();
            // An empty filter, from the constructor's default argument or a null SelectedItem,
            // also skips user filtering.
            if (!string.IsNullOrEmpty(userFilter) && userFilter != Localisation.GetResourceString("All"))
            {
                // Apply the filter
                query = query.Where(x => x.SystemLogUser == userFilter);
            }

            // Both bounds are inclusive. The Where clauses are chained, so the user condition and
            // the date condition must both hold.
            query = query.Where(x => x.SystemLogTimeStamp >= fromDate.Value && x.SystemLogTimeStamp <= toDate.Value);


            // Apply sorting
            switch (sortColumn)
            {
                // Each case orders in the database on the named property. Descending is used for
                // anything other than Ascending.
                case "SystemLogTimeStamp":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogTimeStamp) :
                            query.OrderByDescending(x => x.SystemLogTimeStamp);
                    break;
                case "SystemLogUser":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogUser) :
                            query.OrderByDescending(x => x.SystemLogUser);
                    break;
                case "SystemLogUserID":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogUserID) :
                            query.OrderByDescending(x => x.SystemLogUserID);
                    break;
                case "SystemLogMachine":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogMachine) :
                            query.OrderByDescending(x => x.SystemLogMachine);
                    break;
                case "SystemLogDetail":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogDetail) :
                            query.OrderByDescending(x => x.SystemLogDetail);
                    break;
                case "SystemLogActionType":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogActionType) :
                            query.OrderByDescending(x => x.SystemLogActionType);
                    break;
                case "SystemLogEntityType":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogEntityType) :
                            query.OrderByDescending(x => x.SystemLogEntityType);
                    break;
                case "SystemLogRecordType":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.SystemLogRecordType) :
                            query.OrderByDescending(x => x.SystemLogRecordType);
                    break;

            }

            // The whole filtered and sorted result is read into memory, and totalAuditItems is set
            // to the full match count before the page is cut. AuditTabListLoadData computes the
            // page count right after this returns, and the export uses that count as its page
            // size, so this must stay the unpaged total.
            SystemLogs = new ObservableCollection<SystemLogTbl>(query.ToList());
            totalAuditItems = SystemLogs.Count;
            // Pages are 1-based. For example, page 3 at 100 per page skips 200 rows and takes the
            // next 100.
            return SystemLogs.Skip((pageNumber - 1) * itemsPerPage).Take(itemsPerPage);

        }
        /// <summary>
        /// Builds the audit user filter list from every distinct user in the log, with the
        /// localised "All" placed first.
        /// </summary>
        private List<string> AuditTabListFetchUniqueUsers()
        {
            // No async as query is small/quick and returning a string list.
            var allUsers = beldalixDBConn.Query<SystemLogTbl>("SELECT DISTINCT SystemLogUser FROM SystemLog");
            // Index 0 is the "All" entry, which the constructor and the clear handler select to
            // mean no user filter.
            allUsers.Insert(0, new SystemLogTbl { SystemLogUser = Localisation.GetResourceString("All") });
            List<string> usersList = allUsers.Select(x => x.SystemLogUser).ToList();
            return usersList;
        }
        /// <summary>
        /// Shared Click handler for the four audit paging buttons. It tells them apart by the
        /// button's Name.
        /// </summary>
        private void AuditTabListNavigate(object sender, RoutedEventArgs e)
        {

            // Prev and Next stay within 1 to totalAuditPages. First and Last jump straight to the
            // ends.
            switch ((sender as Button).Name)
            {
                case "btnFirst":
                    auditTabListCurrentPage = 1;
                    break;
                case "btnPrev":
                    if (auditTabListCurrentPage > 1)
                        auditTabListCurrentPage--;
                    break;
                case "btnNext":
                    if (auditTabListCurrentPage < totalAuditPages)
                        auditTabListCurrentPage++;
                    break;
                case "btnLast":
                    // With no matching rows totalAuditPages is 0, so Last sets the current page to
                    // 0 and the label shows "Page 0 of 0".
                    auditTabListCurrentPage = totalAuditPages;
                    break;
            }

            // The current user filter is passed again so the new page comes from the same filtered
            // result.
            string userFilterToUse = (AuditTabCboBoxUserFilter.SelectedItem as string);
            AuditTabListLoadData(auditTabListCurrentPage, userFilterToUse);
            // Scrolls back to the first row so each new page starts at the top of the grid.
            if (dataGridSystemLog.Items.Count > 0)
                dataGridSystemLog.ScrollIntoView(dataGridSystemLog.Items[0]);
        }
        /// <summary>
        /// Replaces the DataGrid's own sorting with a database-side sort across all pages. A repeat
        /// click on the active column flips the direction, and a click on a new column starts
        /// ascending.
        /// </summary>
        private void AuditTabListSort(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;

            // Here you determine the column and order the sorting
            if (column.SortMemberPath == currentAuditSortColumn)
            {
                // Toggle the sort direction if the same column is clicked again
                currentAuditSortDirection = (currentAuditSortDirection == ListSortDirection.Ascending) ?
                    ListSortDirection.Descending :
                    ListSortDirection.Ascending;
            }
            else
            {
                // New column is clicked, so we start with ascending order
                currentAuditSortDirection = ListSortDirection.Ascending;
            }

            // Save the sort column for next fetch
            currentAuditSortColumn = column.SortMemberPath;

            // Apply the visual changes (sort indicators)
            column.SortDirection = currentAuditSortDirection;

            // Remove sort indicators from all other columns
            foreach (var col in dataGridSystemLog.Columns)
            {
                // Only the clicked column keeps a SortDirection, so the built-in sort glyph
                // appears on at most that one column.
                if (col != column)
                {
                    col.SortDirection = null;
                    
                }
                // Strips any arrow added by an earlier sort from every header, including the
                // clicked one. This stops arrows piling up on repeated clicks.
                col.Header = (col.Header).ToString().Replace(" ▲", "").Replace(" ▼", "");
                
            }
            // The header is treated as text. The arrow is appended to the header text after the
            // earlier arrow has been removed.
            var columnHeaderActual = (column.Header).ToString();
            if (currentAuditSortDirection == ListSortDirection.Ascending)
            {
                column.Header = columnHeaderActual + " ▲";
            }
            else
            {
                column.Header = columnHeaderActual + " ▼";
            }

            // The current page is kept rather than reset, so the user stays on the same page
            // number under the new order.
            AuditTabListLoadData(auditTabListCurrentPage, AuditTabCboBoxUserFilter.SelectedItem as string);
            // Marks the event handled so the DataGrid does not also sort the bound page in memory.
            e.Handled = true;
        }
        /// <summary>
        /// Any filter change goes back to page 1, because the old page number may be past the end
        /// of the new result.
        /// </summary>
        private void AuditTabListUpdate(object sender, RoutedEventArgs e)
        {
            // Update UX results grid
            string userFilterToUse = (AuditTabCboBoxUserFilter.SelectedItem as string);

            // Send to Fetch function
            auditTabListCurrentPage = 1;
            AuditTabListLoadData(auditTabListCurrentPage, userFilterToUse);
        }
        #endregion
        /// <summary>
        /// Reloads from page 1 whenever a date picker's calendar closes, with the current user
        /// filter.
        /// </summary>
        private void AuditTabLogDate_Closed(object sender, RoutedEventArgs e)
        {
            auditTabListCurrentPage = 1;
            AuditTabListLoadData(auditTabListCurrentPage, AuditTabCboBoxUserFilter.SelectedItem as string);
        }
        /// <summary>
        /// Fills the watermark of the audit date pickers with localised From or To text when they
        /// load.
        /// </summary>
        private void AuditTabLogDate_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is DatePicker datePicker))
                return;

            // Looks up the picker's inner text box, then its template part PART_Watermark. The
            // method returns without changes if that part is missing or is not a ContentControl.
            var textBox = datePicker.GetChildOfType<DatePickerTextBox>();
            if (!(textBox.Template.FindName("PART_Watermark", textBox) is ContentControl watermark))
                return;

            // Set watermark text based on the name of the DatePicker
            if (datePicker.Name == "AuditTabLogFromDate")
            {
                watermark.Content = Localisation.GetResourceString("FromDate");
            }
            else
            {
                watermark.Content = Localisation.GetResourceString("ToDate");
            }

        }

        // Login Attempts
        #region Login/Access Attempts

        private void LoginAttemptsFilterClear_Click(object sender, RoutedEventArgs e)
        {
            // Resets the login tab to no date range, "All" users and the first result option, then
            // reloads page 1.
            LoginAttemptsFromDate.SelectedDate = null;
            LoginAttemptsToDate.SelectedDate = null;
            LoginAttemptsCboUserFilter.SelectedIndex = 0;
            LoginAttemptsCboResultFilter.SelectedIndex = 0;
            loginAttemptsTabListCurrentPage = 1;
            LoginAttemptsTabListLoadData(loginAttemptsTabListCurrentPage);
            // Also reloads the audit grid at its current page with its current user filter,
            // although none of the audit filters were changed here.
            AuditTabListLoadData(auditTabListCurrentPage, AuditTabCboBoxUserFilter.SelectedItem as string);
        }
        /// <summary>
        /// Login tab twin of AuditTabListNavigate. It uses its own button names and page fields, so
        /// the two tabs page independently.
        /// </summary>
        private void LoginAttemptsListNavigate(object sender, RoutedEventArgs e)
        {

            switch ((sender as Button).Name)
            {
                case "btnFirstLogin":
                    loginAttemptsTabListCurrentPage = 1;
                    break;
                case "btnPrevLogin":
                    if (loginAttemptsTabListCurrentPage > 1)
                        loginAttemptsTabListCurrentPage--;
                    break;
                case "btnNextLogin":
                    if (loginAttemptsTabListCurrentPage < totalLoginAttemptPages)
                        loginAttemptsTabListCurrentPage++;
                    break;
                case "btnLastLogin":
                    loginAttemptsTabListCurrentPage = totalLoginAttemptPages;
                    break;
            }
            LoginAttemptsTabListLoadData(loginAttemptsTabListCurrentPage);
            if (dataGridLoginAttempts.Items.Count > 0)
                dataGridLoginAttempts.ScrollIntoView(dataGridLoginAttempts.Items[0]);
        }
        /// <summary>
        /// Exports every login attempt matching the current filters and sort order, not just the
        /// shown page, to a CSV file. Only admin sessions can export.
        /// </summary>
        private void LoginAttemptsTabExport_Click(object sender, RoutedEventArgs e)
        {

            string dateFormatBuild = Default.AppDateFormat;
            string timeFormatBuild = Default.AppTimeFormat;
            string outputFormatterStr = dateFormatBuild + " " + timeFormatBuild;


            if (!UserSession.HasRequiredLevel(UserLevels.Admin)) { return; }
            // As in the audit export, page 1 with the last counted total as page size returns the
            // whole counted result.
            var allEntries = LoginAttemptsTabListFetchData(1, totalLoginAttemptItems, currentLoginAttemptSortColumn, currentLoginSortDirection);



            var csvData = new StringBuilder();

            // CSV Header
            csvData.AppendLine($"ID,{Localisation.GetResourceString("DateTime")},{Localisation.GetResourceString("UsernameUsed")},{Localisation.GetResourceString("LoginSuccess")}");

            // CSV Body
            foreach (var attempt in allEntries)
            {
                string attemptSuccess = string.Empty;
                // The stored value 1 is written as the localised Success text. Every other value
                // is written as Failure.
                if (attempt.AttemptSuccess == 1)
                {
                    attemptSuccess = Localisation.GetResourceString("Success");
                }
                else
                {
                    attemptSuccess = Localisation.GetResourceString("Failure");
                }
                // Only the username, which is typed at login, goes through CsvField. The ID and
                // the formatted time are written directly.
                csvData.AppendLine($"{attempt.AttemptID},{attempt.AttemptTime.ToString(outputFormatterStr)},{CsvField(attempt.AppUserNameAttempt)},{attemptSuccess}");
            }

            // Save the file
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"soldaNix_LoginAttempts_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                File.WriteAllText(saveFileDialog.FileName, csvData.ToString());
                if (new MessageDialog(Localisation.GetResourceString("ExportComplete"), Localisation.GetResourceString("ToolTipExportComplete"), MessageBoxButton.YesNo).ShowDialog() == true)
                {
                    Process.Start(new ProcessStartInfo(saveFileDialog.FileName)
                    {
                        UseShellExecute = true
                    });
                }
            }

        }
        /// <summary>
        /// Typed text as one CSV field: quoted, with its quotes doubled, and with a leading
        /// apostrophe where it starts as a formula would, so a spreadsheet shows it as text.
        /// </summary>
        private static string CsvField(string text)
        {
            // A leading =, +, -, @, tab or carriage return gets an apostrophe first. For example,
            // =SUM(A1) becomes '=SUM(A1).
            if (text.Length > 0 && "=+-@\t\r".Contains(text[0]))
                text = "'" + text;
            // Wraps the value in quotes and doubles any inner quotes, so commas and line breaks
            // stay within one field. For example, say "hi" becomes "say ""hi""". An empty string
            // becomes "".
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
        /// <summary>
        /// Builds the login attempt query from the date pickers, the user combo box and the result
        /// combo box, executes it in full, records the total and returns one page.
        /// </summary>
        private IEnumerable<SystemLogUserLoginAttemptsTbl> LoginAttemptsTabListFetchData(int pageNumber, int itemsPerPage, string sortColumn, ListSortDirection sortDirection)
        {
            // Returns null when there is no connection. LoginAttemptsTabListLoadData checks for
            // that and leaves the grid and label unchanged.
            if (beldalixDBConn == null)
                return null;

            var query = beldalixDBConn.Table<SystemLogUserLoginAttemptsTbl>();
            DateTime? fromDate = LoginAttemptsFromDate.SelectedDate;
            DateTime? toDate = LoginAttemptsToDate.SelectedDate;


            // Set fromDate and toDate to the earliest and latest date if not set


            if (fromDate == null)
            {
                fromDate = DateTime.MinValue;
            }
            if (toDate == null)
            {
                toDate = DateTime.MaxValue;
            }


            // Same day-bound rule as the audit fetch: From starts at midnight, and To ends at
            // 23:59:59 of its day.
            fromDate = fromDate.Value.Date.AddHours(0).AddMinutes(0).AddSeconds(0);
            toDate = toDate.Value.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            query = query.Where(x => x.AttemptTime >= fromDate.Value && x.AttemptTime <= toDate.Value);
            // The user filter is read from the combo box here, unlike the audit fetch, which
            // receives it as a parameter.
            var userFilter = LoginAttemptsCboUserFilter.SelectedItem as string;
            if (!string.IsNullOrEmpty(userFilter) && userFilter != Localisation.GetResourceString("All"))
            {
                query = query.Where(x => x.AppUserNameAttempt == userFilter);
            }
            // This combo box holds ComboBoxItem entries, so the filter is compared using the text
            // of their Content against the localised strings.
            var selectedItem = LoginAttemptsCboResultFilter.SelectedItem as ComboBoxItem;
            var resultFilter = selectedItem?.Content.ToString();
            int resultFilterInt = 0;
            // Maps the localised result text to the stored flag: Failure gives 0 and Success gives
            // 1.
            if (!string.IsNullOrEmpty(resultFilter) && resultFilter != Localisation.GetResourceString("All"))
            {
                if (resultFilter == Localisation.GetResourceString("Failure"))
                {
                    resultFilterInt = 0;
                }
                if (resultFilter == Localisation.GetResourceString("Success"))
                {
                    resultFilterInt = 1;
                }
            }
            // The same condition guards the filter, so "All" or no selection keeps both successes
            // and failures.
            if (!string.IsNullOrEmpty(resultFilter) && resultFilter != Localisation.GetResourceString("All"))
            {
                query = query.Where(x => x.AttemptSuccess == resultFilterInt);
            }



            // Apply sorting
            switch (sortColumn)
            {
                // The case names must match the DataGrid column SortMemberPath values. Any other
                // value leaves the rows unordered.
                case "AttemptTime":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.AttemptTime) :
                            query.OrderByDescending(x => x.AttemptTime);
                    break;
                case "AppUserNameAttempt":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.AppUserNameAttempt) :
                            query.OrderByDescending(x => x.AppUserNameAttempt);
                    break;
                case "AttemptSuccess":
                    query = (sortDirection == ListSortDirection.Ascending) ?
                            query.OrderBy(x => x.AttemptSuccess) :
                            query.OrderByDescending(x => x.AttemptSuccess);
                    break;


            }


            // The full result is materialised so the count covers every match before the page is
            // cut.
            LoginAttempts = new ObservableCollection<SystemLogUserLoginAttemptsTbl>(query.ToList());
            totalLoginAttemptItems = LoginAttempts.Count;
            return LoginAttempts.Skip((pageNumber - 1) * itemsPerPage).Take(itemsPerPage);

        }
        /// <summary>
        /// Same server-side sort and header arrow handling as AuditTabListSort, applied to the
        /// login grid and its own sort fields.
        /// </summary>
        private void LoginAttemptsTabListSort(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;

            // Here you determine the column and order the sorting
            if (column.SortMemberPath == currentLoginAttemptSortColumn)
            {
                // Toggle the sort direction if the same column is clicked again
                currentLoginSortDirection = (currentLoginSortDirection == ListSortDirection.Ascending) ?
                    ListSortDirection.Descending :
                    ListSortDirection.Ascending;
            }
            else
            {
                // New column is clicked, so we start with ascending order
                currentLoginSortDirection = ListSortDirection.Ascending;
            }

            // Save the sort column for next fetch
            currentLoginAttemptSortColumn = column.SortMemberPath;

            // Apply the visual changes (sort indicators)
            column.SortDirection = currentLoginSortDirection;

            // Remove sort indicators from all other columns
            foreach (var col in dataGridLoginAttempts.Columns)
            {
                if (col != column)
                {
                    col.SortDirection = null;

                }
                col.Header = (col.Header).ToString().Replace(" ▲", "").Replace(" ▼", "");

            }
            var columnHeaderActual = (column.Header).ToString();
            if (currentLoginSortDirection == ListSortDirection.Ascending)
            {
                column.Header = columnHeaderActual + " ▲";
            }
            else
            {
                column.Header = columnHeaderActual + " ▼";
            }


            // Reloads the current page under the new order. The page number is not reset.
            LoginAttemptsTabListLoadData(loginAttemptsTabListCurrentPage);
            // Keeps the DataGrid from also sorting the bound page in memory.
            e.Handled = true;
        }
        /// <summary>
        /// Any login filter change returns to page 1 before reloading.
        /// </summary>
        private void LoginAttemptsTabListUpdate(object sender, RoutedEventArgs e)
        {
            // Send to Fetch function
            loginAttemptsTabListCurrentPage = 1;
            LoginAttemptsTabListLoadData(loginAttemptsTabListCurrentPage);
        }
        /// <summary>
        /// Fetches one login page, binds it and refreshes the page label using the total the fetch
        /// just recorded.
        /// </summary>
        private void LoginAttemptsTabListLoadData(int pageNumber)
        {
            var logs = LoginAttemptsTabListFetchData(pageNumber, LoginRecordsPerPage, currentLoginAttemptSortColumn, currentLoginSortDirection);
            // A null result means there is no connection. The previous page and label are left as
            // they were.
            if (logs == null) { return; }
            dataGridLoginAttempts.ItemsSource = logs;
            // Ceiling division as on the audit tab. For example, 101 attempts at 100 per page give
            // 2 pages.
            totalLoginAttemptPages = (int)Math.Ceiling((double)totalLoginAttemptItems / LoginRecordsPerPage);
            txtPageIndexLogin.Text = $"{Localisation.GetResourceString("Page")} {loginAttemptsTabListCurrentPage.ToString()} {Localisation.GetResourceString("Of")} {totalLoginAttemptPages.ToString()}";
        }

        /// <summary>
        /// Login tab version of the watermark setup. It also returns early if no DatePickerTextBox
        /// is found.
        /// </summary>
        private void LoginAttemptsTabLogDate_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is DatePicker datePicker))
                return;

            var textBox = datePicker.GetChildOfType<DatePickerTextBox>();
            if (textBox == null)
                return;

            if (!(textBox.Template.FindName("PART_Watermark", textBox) is ContentControl watermark))
                return;

            // Set watermark text based on the name of the DatePicker
            if (datePicker.Name == "LoginAttemptsFromDate")
            {
                watermark.Content = Localisation.GetResourceString("FromDate");
            }
            else
            {
                watermark.Content = Localisation.GetResourceString("ToDate");
            }

        }
        #endregion
        /// <summary>
        /// Runs on every size change of a grid and sets all columns to one star each. The columns
        /// then share the grid's width equally, replacing any widths set before.
        /// </summary>
        private void dataGridSystem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var grid = sender as DataGrid;
            if (grid.Columns.Count > 0)
            {
                foreach (var column in grid.Columns)
                {
                    column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
        }
    }

}
