/*
 * Exports a collection of sample records to a remote server over one TCP connection, and lets the
 * user test that connection and save the host and port. The send handler copies each record,
 * converts its start and end times to UTC, stamps it with a SHA-256 hash of its fields and passes
 * it to SendToEnVigilAsync. That method writes one bracketed SQL insert and needs the reply "->OK"
 * before marking the record uploaded. The Cancel button, the send loop and the UI helpers share
 * the transferActive, transferAborted and _errorWhilstSending flags, and because the idle helper
 * clears the error flag, the send handler reads it first.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Management;
using System.Media;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using soldaNix.Classes;
using soldaNix.Models;



namespace soldaNix.Dialog
{
    /// <summary>
    /// Interaction logic for ExportEnvigil.xaml
    /// </summary>
    public partial class ExportEnvigil : System.Windows.Window
    {
        /// <summary>
        /// Set by SendToEnVigilAsync when a record fails and read after the send loop to choose the
        /// closing message. updateUITransferStatus clears it in both states, so it must be read
        /// before that call.
        /// </summary>
        bool _errorWhilstSending = false;
        /// <summary>
        /// The records offered for export; the send loop walks it in order and the idle UI shows
        /// its count as the total.
        /// </summary>
        ObservableCollection<SampleRecords> sampleRecordsExportView;
        /// <summary>
        /// Host and port start as the saved settings and are overwritten from the text boxes on
        /// every send or test; a failed port parse leaves serverPort at 0 before the handler
        /// returns.
        /// </summary>
        private string serverIPorHost;
        int serverPort;
        /// <summary>
        /// Set by Cancel during a transfer and polled by the send loop after each record's reply,
        /// so the record in flight finishes first; cleared only when a new transfer starts.
        /// </summary>
        private bool transferAborted;
        /// <summary>
        /// True from the start to the end of a transfer; it decides whether Cancel asks to abort or
        /// closes the window.
        /// </summary>
        private bool transferActive;
        /// <summary>
        /// Obtained when the window is constructed, before the constructor body runs;
        /// SendToEnVigilAsync uses it to store each record's upload flag.
        /// </summary>
        Database beldalixDB = Database.GetInstance();

        public ExportEnvigil(ObservableCollection<SampleRecords> sampleRecordsExportView)
        {
            InitializeComponent();

            this.sampleRecordsExportView = sampleRecordsExportView;

            // The host and port shown first are the ones last written by SaveSettings.
            serverIPorHost = soldaNix.Properties.Settings.Default.AppExportEnvigilIPAddress;
            serverPort = soldaNix.Properties.Settings.Default.AppExportEnvigilPortNo;

            IpAddressTextBox.Text = serverIPorHost;
            PortNumberTextBox.Text = serverPort.ToString();

            // With records present, both helpers run their idle branch, which enables the inputs,
            // fills in the record total and hides the progress text and icon.
            if (sampleRecordsExportView.Count > 0)
            {
                updateUITransferStatus(false);
                updateUITestStatus(false);
            }
            else
            {
                // Closed once shown, since ShowDialog on a window closed here would throw.
                Loaded += (s, e) => this.Close();
            }
        }

        /// <summary>
        /// During a transfer Cancel asks for confirmation and only requests the abort, leaving the
        /// running loop to stop after its current record; otherwise it closes the dialog with a
        /// false result.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (transferActive)
            {
                MessageDialog messageDialog = new MessageDialog(Localisation.GetResourceString("CancelTransfer"), Localisation.GetResourceString("CancelTransferCOnfirm"), System.Windows.MessageBoxButton.YesNo, false);
                messageDialog.ShowDialog();

                if (messageDialog.DialogResult == true)
                {
                    transferAborted = true;
                    // Going idle here at once also clears transferActive, so a further Cancel
                    // click closes the window; the loop calls the same helper again when it stops.
                    updateUITransferStatus(false);
                    // Send stays off until the loop sees the abort and ends, so a second transfer
                    // cannot start beside it.
                    btnSendToEnVigil.IsEnabled = false;
                }
            }
            else
            {
                // When the dialog was opened with ShowDialog, setting DialogResult ends it and
                // hands false to the caller.
                this.DialogResult = false;
                this.Close();
            }
        }

        /// <summary>
        /// Sends every record over one connection. Any exception that SendToEnVigilAsync does not
        /// handle itself, such as a refused connection, ends in the catch below, which reports it
        /// and returns the UI to idle.
        /// </summary>
        private async void btnSendToEnVigil_Click(object sender, RoutedEventArgs e)
        {
            serverIPorHost = IpAddressTextBox.Text;
            // int.TryParse also accepts numbers outside the port range, such as 70000;
            // ConnectAsync then throws ArgumentOutOfRangeException and the catch reports it.
            if (!int.TryParse(PortNumberTextBox.Text, out serverPort))
            {
                new MessageDialog("Warning", Localisation.GetResourceString("InvalidPortNo"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                return;
            }

            // Released when the send ends, whichever way it ends.
            using TcpClient client = new TcpClient();


            // A literal address is tried first, so any text that parses as an address, including a
            // bare number, is used directly and never looked up by name; other text must pass
            // Uri.CheckHostName and is resolved by ConnectAsync.
            try
            {

                // Check if the host is a valid IP address or a valid hostname
                if (IPAddress.TryParse(serverIPorHost, out IPAddress ipAddress))
                {
                    // Host is a valid IP address
                    await client.ConnectAsync(ipAddress, serverPort);
                }
                else if (Uri.CheckHostName(serverIPorHost) != UriHostNameType.Unknown)
                {
                    // Host is a valid hostname
                    await client.ConnectAsync(serverIPorHost, serverPort);
                }
                else
                {
                    // Host is not a valid IP address or hostname
                    new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("InvalidIPHostname"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    // Returning here leaves the UI idle, because the busy state is only switched
                    // on after a successful connect; the using declaration still releases the
                    // client.
                    return;
                }

                // One stream carries every record in turn, and each request is written only after
                // the previous reply has been read.
                NetworkStream stream = client.GetStream();

                // Fixed before the loop, so the percentage is measured against the count at the
                // start.
                int totalRecords = sampleRecordsExportView.Count;
                int recordsSent = 0;

                // Switching to busy also clears transferAborted and _errorWhilstSending left over
                // from an earlier run.
                updateUITransferStatus(true);

                foreach (var sampleRecord in sampleRecordsExportView)
                {
                    // A copy is built so that the UTC conversion here and the quote doubling in
                    // SendToEnVigilAsync change only the copy, not the record held in the
                    // collection.
                    SampleRecords singleSampleRecord = new SampleRecords();
                    singleSampleRecord.SampleRecordID = sampleRecord.SampleRecordID;
                    singleSampleRecord.SampleRecordUniqueRef = sampleRecord.SampleRecordUniqueRef;
                    singleSampleRecord.SampleRecordStartDateTime = sampleRecord.SampleRecordStartDateTime;
                    singleSampleRecord.SampleRecordEndDateTime = sampleRecord.SampleRecordEndDateTime;
                    singleSampleRecord.SampleRecordStatus = sampleRecord.SampleRecordStatus;
                    singleSampleRecord.SampleRecordVolume = sampleRecord.SampleRecordVolume;
                    singleSampleRecord.SampleRecordFlowRate = sampleRecord.SampleRecordFlowRate;
                    singleSampleRecord.SampleRecordPlateID = sampleRecord.SampleRecordPlateID;
                    singleSampleRecord.SampleRecordArea = sampleRecord.SampleRecordArea;
                    singleSampleRecord.SampleRecordLocation = sampleRecord.SampleRecordLocation;
                    singleSampleRecord.SampleRecordUser = sampleRecord.SampleRecordUser;
                    singleSampleRecord.SampleRecordTargetVolume = sampleRecord.SampleRecordTargetVolume;
                    singleSampleRecord.SampleRecordTargetFlowRate = sampleRecord.SampleRecordTargetFlowRate;
                    singleSampleRecord.SampleRecordNoRuns = sampleRecord.SampleRecordNoRuns;
                    singleSampleRecord.SampleRecordInterval = sampleRecord.SampleRecordInterval;
                    singleSampleRecord.SampleRecordTour = sampleRecord.SampleRecordTour;
                    singleSampleRecord.SampleRecordRecipe = sampleRecord.SampleRecordRecipe;
                    singleSampleRecord.SampleRecordPlateNo = sampleRecord.SampleRecordPlateNo;
                    singleSampleRecord.SampleRecordPlateLot = sampleRecord.SampleRecordPlateLot;
                    singleSampleRecord.SampleRecordPlateBatch = sampleRecord.SampleRecordPlateBatch;
                    singleSampleRecord.SampleRecordPlateExpiry = sampleRecord.SampleRecordPlateExpiry;


                    // Convert to UTC
                    TimeZoneInfo timeZone = TimeZoneInfo.Local;
                    // TimeZoneInfo.ConvertTimeToUtc throws ArgumentException for a value whose
                    // Kind is Utc or for a local time skipped by a daylight-saving change, which
                    // ends the whole send through the catch below. Expiry is not converted and
                    // keeps its stored time.
                    singleSampleRecord.SampleRecordStartDateTime = TimeZoneInfo.ConvertTimeToUtc(singleSampleRecord.SampleRecordStartDateTime, timeZone);
                    singleSampleRecord.SampleRecordEndDateTime = TimeZoneInfo.ConvertTimeToUtc(singleSampleRecord.SampleRecordEndDateTime, timeZone);


                    // The hash input joins the fields with no separator, and each date becomes 14
                    // UTC digits, ending in 140509 for 14:05:09. A fixed text suffix closes it,
                    // and the ID, plate number, lot, batch and expiry are not part of it. It is
                    // taken before quote doubling, so it covers the values as stored.
                    string combinedString = singleSampleRecord.SampleRecordUniqueRef + singleSampleRecord.SampleRecordStartDateTime.ToString("yyyyMMddHHmmss") +
                        singleSampleRecord.SampleRecordEndDateTime.ToString("yyyyMMddHHmmss") + singleSampleRecord.SampleRecordStatus +
                        singleSampleRecord.SampleRecordVolume + singleSampleRecord.SampleRecordFlowRate + singleSampleRecord.SampleRecordPlateID +
                        singleSampleRecord.SampleRecordArea + singleSampleRecord.SampleRecordLocation + singleSampleRecord.SampleRecordUser +
                        singleSampleRecord.SampleRecordTargetVolume + singleSampleRecord.SampleRecordTargetFlowRate + singleSampleRecord.SampleRecordNoRuns +
                        singleSampleRecord.SampleRecordInterval + singleSampleRecord.SampleRecordTour + singleSampleRecord.SampleRecordRecipe + "TimeWaitsForNoOne";

                    string hashedString = soldaNix.Classes.Security.SHA256Encode(combinedString);

                    singleSampleRecord.SampleRecordVerification = hashedString;

                    // A false result means SendToEnVigilAsync has already shown its own message
                    // and set _errorWhilstSending, so the loop just stops and no further record is
                    // sent.
                    if (!await SendToEnVigilAsync(singleSampleRecord, stream))
                        break; // fail sending cancel all

                    // Checked only after this record's reply, so a record being sent when Cancel
                    // was confirmed is already marked uploaded when the loop stops.
                    if (transferAborted)
                    {
                        updateUITransferStatus(false);
                        break; // user aborted
                    }

                    recordsSent++;
                    // totalRecords is at least 1 whenever the loop body runs, and the division is
                    // done in double: 3 of 8 records gives 37.5, which UpdateTransferProgress
                    // rounds for display.
                    double percentage = (double)recordsSent / totalRecords * 100;
                    UpdateTransferProgress(percentage, recordsSent);

                }

                // Close the stream and the socket
                stream.Close();
                // Closed here on a normal exit; the using declaration also disposes the client on
                // a return or an exception.
                client.Close();

                // The flags are read before updateUITransferStatus(false) clears
                // _errorWhilstSending. Success needs neither flag, and an abort shows its own
                // message. An error gets no second message, since SendToEnVigilAsync showed one.
                if (!transferAborted && !_errorWhilstSending)
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("SampleRecordSuccessfulySent"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    updateUITransferStatus(false);
                }
                else if (transferAborted)
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("TransferAborted"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    updateUITransferStatus(false);
                }
                else
                    updateUITransferStatus(false);

            }
            catch (Exception ex)
            {
                // Connection failures, out-of-range ports and time conversion errors arrive here;
                // the message carries the exception text and the UI returns to idle.
                new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("ErrorSendingSampleRecords") + " " + ex.Message, System.Windows.MessageBoxButton.OK, false).ShowDialog();
                updateUITransferStatus(false);
            }

        }

        /// <summary>
        /// Tests the server by sending a fixed SELECT and needing the exact reply "-&gt;OK". The
        /// client is closed on every path: before the try for a bad port, and in finally otherwise,
        /// including the early return inside the try.
        /// </summary>
        private async void btnTestConnect_Click(object sender, RoutedEventArgs e)
        {
            TcpClient client = new TcpClient();
            serverIPorHost = IpAddressTextBox.Text;
            if (!int.TryParse(PortNumberTextBox.Text, out serverPort))
            {
                client.Close();
                new MessageDialog("Warning", Localisation.GetResourceString("InvalidPortNo"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                return;
            }

            try
            {

                // The busy state disables Cancel and Send as well as the inputs, and each exit
                // from the try switches it back before its message is shown.
                updateUITestStatus(true);

                // Check if the host is a valid IP address or a valid hostname
                if (IPAddress.TryParse(serverIPorHost, out IPAddress ipAddress))
                {
                    // Host is a valid IP address
                    await client.ConnectAsync(ipAddress, serverPort);
                }
                else if (Uri.CheckHostName(serverIPorHost) != UriHostNameType.Unknown)
                {
                    // Host is a valid hostname
                    await client.ConnectAsync(serverIPorHost, serverPort);
                }
                else
                {
                    // Host is not a valid IP address or hostname
                    updateUITestStatus(false);
                    new MessageDialog("Error", Localisation.GetResourceString("InvalidIPHostname"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    return;
                }

                //Get a client stream for reading and writing
                NetworkStream stream = client.GetStream();

                // Uses the same tag framing as the insert in SendToEnVigilAsync, with the SQL
                // between the SQL tags.
                string testString = "[DB]SELF[\\DB][SQL]SELECT * from Plates[\\SQL]";

                // Asynchronous, and given up after 10 seconds, so a server that accepts but does
                // not answer neither freezes the window nor keeps the test running.
                using var timeout = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(10));
                // ASCII encoding is used in both directions, as in SendToEnVigilAsync.
                byte[] dataToSend = Encoding.ASCII.GetBytes(testString);
                await stream.WriteAsync(dataToSend, 0, dataToSend.Length, timeout.Token);

                //Read a received data from a network stream
                byte[] recvBytes = new byte[512];
                // Only what a single read of up to 512 bytes returns is compared. Zero bytes from
                // a server that closed the connection give an empty string, which is reported as a
                // failure.
                int readed = await stream.ReadAsync(recvBytes, 0, recvBytes.Length, timeout.Token);

                //Convert byte array to string
                string recvData = Encoding.ASCII.GetString(recvBytes, 0, readed);

                if (recvData == "->OK")
                {
                    updateUITestStatus(false);
                    new MessageDialog(Localisation.GetResourceString("Information"), "Connection to enVigil FMS server successful", System.Windows.MessageBoxButton.OK, false).ShowDialog();
                }
                else
                {
                    updateUITestStatus(false);
                    // Any reply other than "->OK" is shown to the user after the localised failure
                    // message.
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorConnectionToFMSFailed") + " - SQL Server Error: " + recvData, System.Windows.MessageBoxButton.OK, false).ShowDialog();
                }
                //all done closing objects and FileStream
                stream.Close();

            }
            catch (System.Net.Sockets.SocketException ex)
            {
                updateUITestStatus(false);
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorConnectionToFMSFailed") + " - " + ex.Message, System.Windows.MessageBoxButton.OK, false).ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception other than SocketException lands here, such as the
                // ArgumentOutOfRangeException ConnectAsync throws for a port outside the valid
                // range.
                updateUITestStatus(false);
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorConnectionToFMSFailed") + " - " + ex.Message, System.Windows.MessageBoxButton.OK, false).ShowDialog();
            }
            finally
            {
                client.Close();
            }


        }

        /// <summary>
        /// Saves host and port separately. An empty box keeps the stored value, and a valid one is
        /// written and saved at once. An invalid host shows a warning and returns before the port
        /// is looked at, while an invalid port after a valid host leaves the new host saved.
        /// </summary>
        private void SaveSettings(object sender, System.Windows.RoutedEventArgs e)
        {

            if (!string.IsNullOrEmpty(IpAddressTextBox.Text))
            {
                // Accepts the same hosts as the send and test handlers: a literal address or a
                // name that Uri.CheckHostName recognises.
                if (IPAddress.TryParse(IpAddressTextBox.Text, out IPAddress ipAddress) || Uri.CheckHostName(IpAddressTextBox.Text) != UriHostNameType.Unknown)
                {
                    soldaNix.Properties.Settings.Default.AppExportEnvigilIPAddress = IpAddressTextBox.Text;
                    Properties.Settings.Default.Save();
                }
                else
                {
                    new MessageDialog("Warning", Localisation.GetResourceString("InvalidIPHostname"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    return;
                }
            }

            if (!string.IsNullOrEmpty(PortNumberTextBox.Text))
            {
                // Convert.ToInt32 parses the same text that int.TryParse just accepted, so it
                // gives the same value; no port range check is made here.
                if (int.TryParse(PortNumberTextBox.Text, out int port))
                {
                    soldaNix.Properties.Settings.Default.AppExportEnvigilPortNo = Convert.ToInt32(PortNumberTextBox.Text);
                    Properties.Settings.Default.Save(); // Save the settings
                }
                else
                {
                    new MessageDialog("Warning", Localisation.GetResourceString("InvalidPortNo"), System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    return;
                }
            }
        }

        /// <summary>
        /// Sends one record and returns true only after the server answers "-&gt;OK" and the upload
        /// flag has been stored. On any failure it shows its own message, sets _errorWhilstSending
        /// and returns false instead of throwing, so the caller only has to stop its loop.
        /// </summary>
        private async Task<bool> SendToEnVigilAsync(SampleRecords sampleRecord, NetworkStream stream)
        {
            try
            {
                // Any status other than 1 maps to 513 in the PlateStatus column, so status 0 gives
                // 513; the raw status also goes into ActiveAirHeadStatus.
                int state = 1;
                if (sampleRecord.SampleRecordStatus != 1)
                {
                    state = 513;
                }


                // Sanitize query
                sampleRecord.SampleRecordUser = sampleRecord.SampleRecordUser.Replace("'", "''");
                // Doubling single quotes keeps each value inside its quoted SQL literal, so it's
                // becomes it''s. A null in any of these fields throws NullReferenceException,
                // which the general catch turns into a failed record.
                sampleRecord.SampleRecordArea = sampleRecord.SampleRecordArea.Replace("'", "''");
                sampleRecord.SampleRecordLocation = sampleRecord.SampleRecordLocation.Replace("'", "''");
                sampleRecord.SampleRecordPlateID = sampleRecord.SampleRecordPlateID.Replace("'", "''");
                sampleRecord.SampleRecordRecipe = sampleRecord.SampleRecordRecipe.Replace("'", "''");
                sampleRecord.SampleRecordTour = sampleRecord.SampleRecordTour.Replace("'", "''");
                sampleRecord.SampleRecordVerification = sampleRecord.SampleRecordVerification.Replace("'", "''");

                sampleRecord.SampleRecordPlateBatch = sampleRecord.SampleRecordPlateBatch.Replace("'", "''");
                sampleRecord.SampleRecordPlateLot = sampleRecord.SampleRecordPlateLot.Replace("'", "''");
                sampleRecord.SampleRecordPlateNo = sampleRecord.SampleRecordPlateNo.Replace("'", "''");

                // Text fields and dates are quoted, while status, volume and state go in unquoted;
                // dates use yyyy-MM-dd HH:mm:ss, with start and end already in UTC. With INSERT OR
                // REPLACE, a row that conflicts on a unique key replaces the existing one rather
                // than being rejected.
                string dataString = $"[DB]SELF[\\DB][SQL]INSERT OR REPLACE INTO Plates (Operator, ControllerName, ControllerID, LocationName, LocationID, SystemName, SampleStart, SampleEnd, ActiveAirHeadStatus, AssemblySerialNumber, PlateBarcode, RecipeName, SampledVolume, Type,PlateStatus,PlateNumber,Lot,ExpiryDate,ProductionBatch) " +
                                    $"VALUES('{sampleRecord.SampleRecordUser}', '{sampleRecord.SampleRecordArea}', 0, '{sampleRecord.SampleRecordLocation}', 0, '[SYSTEMNAME]', " +
                                    $"'{sampleRecord.SampleRecordStartDateTime:yyyy-MM-dd HH:mm:ss}', '{sampleRecord.SampleRecordEndDateTime:yyyy-MM-dd HH:mm:ss}', " +
                                    $"{sampleRecord.SampleRecordStatus}, '860000', '{sampleRecord.SampleRecordPlateID}', '{sampleRecord.SampleRecordRecipe}', " +
                                    $"{sampleRecord.SampleRecordVolume}, 10, {state},'{sampleRecord.SampleRecordPlateNo}','{sampleRecord.SampleRecordPlateLot}','{sampleRecord.SampleRecordPlateExpiry:yyyy-MM-dd HH:mm:ss}','{sampleRecord.SampleRecordPlateBatch}')[\\SQL]";




                // Convert to byte array
                byte[] dataToSend = Encoding.ASCII.GetBytes(dataString);

                // Write data to stream
                await stream.WriteAsync(dataToSend, 0, dataToSend.Length);

                // Read response
                byte[] recvBytes = new byte[512];
                // The loop waits here until the server answers or the connection fails; zero bytes
                // read give an empty string, which fails the check below.
                int readed = await stream.ReadAsync(recvBytes, 0, recvBytes.Length);

                // Convert response to string
                string recvData = Encoding.ASCII.GetString(recvBytes, 0, readed);

                // Only the exact four characters "->OK" count as success; any other text,
                // including an empty reply, is shown to the user.
                if (recvData != "->OK")
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), $"{Localisation.GetResourceString("ErrorSendingSampleRecord")} - {Localisation.GetResourceString("Error")}: {recvData}", System.Windows.MessageBoxButton.OK, false).ShowDialog();
                    _errorWhilstSending = true;
                    return false;
                }

                // Set samplerecord as uploaded
                sampleRecord.SampleRecordUploadedToEnVigil = true;
                // The flag is stored by record ID in Collections and then in the database; if
                // either update throws, the catch below counts the record as failed and the loop
                // stops.
                Collections.UpdateSampleRecordUploadedToEnVigil(sampleRecord.SampleRecordID, true);
                beldalixDB.UpdateSampleRecordUploadedToEnVigil(sampleRecord.SampleRecordID, true);

                return true;
            }
            catch (SocketException ex)
            {
                // Socket errors and all other exceptions are handled alike: show the message, set
                // the error flag and return false.
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorConnectionToFMSFailed") + " - " + ex.Message, System.Windows.MessageBoxButton.OK, false).ShowDialog();
                _errorWhilstSending = true;
                return false;

            }
            catch (Exception ex)
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorConnectionToFMSFailed") + " - " + ex.Message, System.Windows.MessageBoxButton.OK, false).ShowDialog();
                _errorWhilstSending = true;
                return false;
            }
        }

        /// <summary>
        /// Slides the icon from the canvas's left edge to where its right side meets the canvas's
        /// right edge every 2 seconds, while fading it in and out over 1 second each way. With a
        /// 300-wide canvas and a 40-wide icon the end point is 260, taken from the widths measured
        /// when the animation starts.
        /// </summary>
        private void StartFileTransferAnimation()
        {
            // Create and start the animation for the file transfer icon
            DoubleAnimation fileTransferAnimation = new DoubleAnimation
            {
                From = 0,
                To = TransferCanvas.ActualWidth - FileTransferIcon.ActualWidth, // Set the end position to the width of the transfer line
                Duration = TimeSpan.FromSeconds(2), // Set the duration of the animation
                RepeatBehavior = RepeatBehavior.Forever // Repeat the animation indefinitely
            };

            DoubleAnimation animation = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(1),
                AutoReverse = true,
                RepeatBehavior = RepeatBehavior.Forever
            };



            // Start the animation for the file transfer icon
            FileTransferIcon.BeginAnimation(Canvas.LeftProperty, fileTransferAnimation);
            FileTransferIcon.BeginAnimation(Image.OpacityProperty, animation);
        }

        /// <summary>
        /// Passing null to BeginAnimation removes the running animations, so Left and Opacity
        /// return to their base values.
        /// </summary>
        private void StopFileTransferAnimation()
        {
            // Stop the animation for the file transfer icon
            FileTransferIcon.BeginAnimation(Canvas.LeftProperty, null);
            FileTransferIcon.BeginAnimation(Image.OpacityProperty, null);
        }

        /// <summary>
        /// Math.Round rounds halves to even by default, so 1 of 8 records (12.5) shows 12% and 3 of
        /// 8 (37.5) shows 38%. At 100 the percentage text is replaced by the completed message.
        /// </summary>
        private void UpdateTransferProgress(double percentage, int recordsSent)
        {
            // Update the UI element that shows the transfer progress
            percentage = Math.Round(percentage, 0);
            TransferPercentage.Text = $"{Localisation.GetResourceString("Sending")}... {percentage}%";
            if (percentage == 100)
            {
                TransferPercentage.Text = Localisation.GetResourceString("TransferCompleted");
            }

            TotalRecordsSent.Text = recordsSent.ToString();
        }

        /// <summary>
        /// Enables or disables the inputs and all three buttons around a connection test. The idle
        /// branch enables Send and Cancel unconditionally, and it hides and empties the progress
        /// text, which the transfer display shares.
        /// </summary>
        private void updateUITestStatus(bool testing)
        {

            if (testing)
            {
                IpAddressTextBox.IsEnabled = false;
                PortNumberTextBox.IsEnabled = false;
                btnTestConnect.Content = Localisation.GetResourceString("Connecting") + "...";
                btnTestConnect.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnSendToEnVigil.IsEnabled = false;
                TransferPercentage.Visibility = System.Windows.Visibility.Visible;
                TransferPercentage.Text = Localisation.GetResourceString("TestingConnection") + "...";
            }
            else
            {
                IpAddressTextBox.IsEnabled = true;
                PortNumberTextBox.IsEnabled = true;
                btnTestConnect.Content = Localisation.GetResourceString("TestConnect");
                btnTestConnect.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnSendToEnVigil.IsEnabled = true;
                TransferPercentage.Visibility = System.Windows.Visibility.Hidden;
                TransferPercentage.Text = "";
            }
        }

        /// <summary>
        /// Busy resets the abort and error flags, zeroes the sent count, turns Cancel into a red
        /// abort button and starts the animation. Idle refreshes the total from the collection,
        /// clears the error flag and transferActive, restores the Close button and stops the
        /// animation. transferAborted is cleared only by the busy branch, so it survives an idle
        /// call until the send handler reports the abort.
        /// </summary>
        private void updateUITransferStatus(bool transferStatus)
        {
            // Update UI
            if (transferStatus == true)
            {
                transferActive = true;
                transferAborted = false;
                _errorWhilstSending = false;
                TotalRecordsSent.Text = "0";
                IpAddressTextBox.IsEnabled = false;
                PortNumberTextBox.IsEnabled = false;
                btnCancel.Content = Localisation.GetResourceString("CancelTransfer");
                btnCancel.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "buttonStandardRed");
                btnSendToEnVigil.IsEnabled = false;
                btnTestConnect.IsEnabled = false;
                TransferPercentage.Visibility = System.Windows.Visibility.Visible;
                FileTransferIcon.Visibility = System.Windows.Visibility.Visible;
                StartFileTransferAnimation();
            }
            else
            {
                // refresh outstanding records count
                TotalRecords.Text = sampleRecordsExportView.Count.ToString();
                this._errorWhilstSending = false;
                transferActive = false;
                IpAddressTextBox.IsEnabled = true;
                PortNumberTextBox.IsEnabled = true;
                btnCancel.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "buttonStandard");
                btnCancel.Content = Localisation.GetResourceString("Close");
                btnSendToEnVigil.IsEnabled = true;
                btnTestConnect.IsEnabled = true;
                FileTransferIcon.Visibility = System.Windows.Visibility.Hidden;
                TransferPercentage.Visibility = System.Windows.Visibility.Hidden;
                StopFileTransferAnimation();
            }
        }

    }
}
