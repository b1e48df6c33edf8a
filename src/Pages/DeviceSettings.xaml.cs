/*
 * Shows details of the connected device and lets a user change its settings. Each change is
 * checked against the user's level, written to the audit log, saved to the application settings
 * and then sent to the device. The constructor fills the labels and controls from the shared
 * Device instance and the stored settings while _isInitializing is true, so the change handlers it
 * triggers do nothing. It clears that flag only when a device is connected. Each settings handler
 * either puts the control back for users below Supervisor or records, saves and pushes the new
 * value, and a confirmed reset clears the device.
 */
using soldaNix.Classes;
using soldaNix.Dialog;
using SQLite;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace soldaNix.Pages
{
    /// <summary>
    /// Interaction logic for DeviceSettings.xaml
    /// </summary>
    public partial class DeviceSettings : Page
    {
        /// <summary>
        /// Shared Database instance. The constructor connects it only when a device is connected,
        /// and the handlers use it to write audit records.
        /// </summary>
        Classes.Database beldalixDB = Classes.Database.GetInstance();
        /// <summary>
        /// Shared Device instance, read for the connection state and for every detail shown on the
        /// page.
        /// </summary>
        Classes.Device beldalixDevice = Classes.Device.GetInstance();
        /// <summary>
        /// Set only in the connected branch of the constructor, so it stays null when no device is
        /// connected.
        /// </summary>
        public SQLiteConnection beldalixDBConn;
        /// <summary>
        /// Guard that every settings handler reads first: while it is true, events raised by code
        /// setting a control are ignored. It starts true so the selections made in the constructor
        /// neither log nor send anything. It stays true when no device is connected, which leaves
        /// all those handlers inert.
        /// </summary>
        private bool _isInitializing = true;
        public DeviceSettings()
        {
            InitializeComponent();
            // Everything below needs the device's details, so without a connection the info panel
            // is hidden and a notice is shown instead.
            if (beldalixDevice.isConnected)
            {
                beldalixDB.DBConnect();
                beldalixDBConn = beldalixDB.GetConnectionSingleton();
                deviceInfo.Visibility = Visibility.Visible;
                
                modelNo.Text = Classes.Localisation.GetResourceString("ModelNo") + ": " +beldalixDevice.DeviceModelNo;
                serialNo.Text = Classes.Localisation.GetResourceString("SerialNo") + ": " + beldalixDevice.DeviceSerialNo;
                firmWare.Text = Classes.Localisation.GetResourceString("FirmwareVersion") + ": " + beldalixDevice.DeviceFirmwareVer;
                // The percentage string gets a % appended, so a level of 85 shows as the localised
                // label followed by ": 85%".
                batteryLevel.Text = Classes.Localisation.GetResourceString("BatteryLevel") + ": " + beldalixDevice.DeviceBatteryLevelPercentString + "%";

                DateTime calDateResult = beldalixDevice.DeviceCalibrationDate;

                // The calibration date uses the application's date format setting, not the device
                // date format chosen further down.
                calDate.Text = Classes.Localisation.GetResourceString("CalibrationDate") + ": " + calDateResult.ToString(Properties.Settings.Default.AppDateFormat);

                // Any Checked or Unchecked handler raised by setting these returns at once,
                // because _isInitializing is still true.
                chkUpdatePetriPopup.IsChecked = Properties.Settings.Default.DeviceSetPetriPopUp;
                chkUpdateTourPopup.IsChecked = Properties.Settings.Default.DeviceSetTourRFIDPopUp;

                //Set the current language in the dropdown- ensuring we start with index 0;
                string deviceLanguage = Properties.Settings.Default.DeviceLocalisation;
                // Column 0 of each row holds the stored language code. The row index doubles as
                // the combo box index and, in the change handler, as the number sent to the
                // device, so rows and combo items must line up.
                string[,] appLanguages = Globals.appLanguages;

                for (int i = 0; i < appLanguages.GetLength(0); i++)
                {
                    // If no row matches the stored code, the combo box keeps whatever selection it
                    // already had.
                    if (appLanguages[i,0] == deviceLanguage)
                    {
                        cboDeviceLanguage.SelectedIndex = i;
                        break;
                    }
                }

                //set the current date format in the dropdown
                string currentDevicedateFormat = Properties.Settings.Default.AppDeviceDateFormat;
                for (int i = 0; i < cmbDateFormat.Items.Count; i++)
                {
                    // Items are matched by their Tag, which holds the format string kept in
                    // settings; entries that are not ComboBoxItem are skipped.
                    if (cmbDateFormat.Items[i] is ComboBoxItem item && item.Tag.ToString() == currentDevicedateFormat)
                    {
                        cmbDateFormat.SelectedIndex = i;
                        break;
                    }
                }

                // The super admin panel is shown only to a user whose name is superadmin, compared
                // without regard to case.
                if (Classes.UserSession.CurrentUser.AppUserName.ToLower() == "superadmin")
                {
                    superAdminSettings.Visibility = Visibility.Visible;
                }
                else
                {
                    superAdminSettings.Visibility = Visibility.Collapsed;
                }

                // For an RFID model, the model text is rebuilt with an RFID suffix and the RFID
                // icon is shown.
                if (beldalixDevice.DeviceRFIDModel)
                {
                    modelNo.Text = Classes.Localisation.GetResourceString("ModelNo") + ": " + beldalixDevice.DeviceModelNo + " (RFID Model)";
                    rfidEnabledIcon.Visibility = Visibility.Visible;
                }

                // Cleared last so that every control set above stays silent; from here on, user
                // changes reach the handlers.
                _isInitializing = false;
            }
            else
            {
                deviceInfo.Visibility = Visibility.Hidden;
                new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
            }  
        }

        #region General Device Setup Stuff
        /// <summary>
        /// Handles only turning the option off. It logs Yes to No and saves DeviceSetTimeOnConnect
        /// as false, without sending anything to the device. Users below Supervisor get nothing
        /// saved or logged.
        /// </summary>
        private void chkUpdateDeviceTime_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                return;
            }

            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("UpdateTimeOnConnect"),
                                          "Yes",
                                          "No");
            Properties.Settings.Default.DeviceSetTimeOnConnect = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Turns the petri dish pop-up on: checks the user's level, logs No to Yes, saves the
        /// setting and, if the device is still connected, sends PetriDishEnable.On.
        /// </summary>
        private void chkUpdatePetriPopup_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                // The flag is raised around the revert so that the Unchecked handler it triggers
                // returns at once, instead of running its own level check and writing an audit
                // record.
                _isInitializing = true;
                chkUpdatePetriPopup.IsChecked = false;
                _isInitializing = false;
                return;
            }

            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("PetriDishPopUp"),
                                          "No",
                                          "Yes");
            Properties.Settings.Default.DeviceSetPetriPopUp = true;
            Properties.Settings.Default.Save();
            
            // The setting has already been saved at this point, so if the device is no longer
            // connected the new value stays stored and only a notice is shown.
            if (beldalixDevice.isConnected)
            {
                DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                beldalixDeviceFunc.SetSystemPetriDishPopUp((short)Classes.Globals.PetriDishEnable.On);
            }
            else
            {new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();}
        }

        /// <summary>
        /// Mirror of the Checked handler: it restores the tick for lower levels, and otherwise logs
        /// Yes to No, saves false and sends PetriDishEnable.Off.
        /// </summary>
        private void chkUpdatePetriPopup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                _isInitializing = true;
                chkUpdatePetriPopup.IsChecked = true;
                _isInitializing = false;
                return;
            }

            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("PetriDishPopUp"),
                                          "Yes",
                                          "No");
            Properties.Settings.Default.DeviceSetPetriPopUp = false;
            Properties.Settings.Default.Save();
            if (beldalixDevice.isConnected)
            {
                DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                beldalixDeviceFunc.SetSystemPetriDishPopUp((short)Classes.Globals.PetriDishEnable.Off);
            }
            else
            {
                new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
            }
        }

        /// <summary>
        /// Runs when the device language selection changes. For users below Supervisor the stored
        /// language is selected again. That selection raises this handler once more, which then
        /// finds the same index already selected, so no further event follows.
        /// </summary>
        private void cboDeviceLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                string deviceLanguage = Properties.Settings.Default.DeviceLocalisation;
                string[,] appLanguages = Globals.appLanguages;
                
                for (int i = 0; i < appLanguages.GetLength(0); i++)
                {
                    if (appLanguages[i, 0] == deviceLanguage)
                    {
                        cboDeviceLanguage.SelectedIndex = i;
                        return;
                    }
                }
                return;
            }

            //Stops the app from shutting down when user clicks on the window before completion of above SelectIndex funtion
            if (!cboDeviceLanguage.IsLoaded)
            {
                return;
            }

            // The selected row's code becomes the new setting, and its index is the value the
            // device receives. For example, choosing the third entry stores appLanguages[2,0] and
            // sends 2.
            string newSetting = Classes.Globals.appLanguages[cboDeviceLanguage.SelectedIndex, 0];
            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("Language"),
                                          Properties.Settings.Default.DeviceLocalisation,
                                          newSetting);

            //Save the changes to user Settings
            Properties.Settings.Default.DeviceLocalisation = newSetting;
            Properties.Settings.Default.Save();

            // This notice appears before the device is written to, and it appears even when the
            // device then turns out to be disconnected.
            new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("DeviceLanguageChange")).ShowDialog();

            short newLanguage = (short)cboDeviceLanguage.SelectedIndex;

            //write to device
            if (beldalixDevice.isConnected)
            {
                DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                beldalixDeviceFunc.SetSystemLanguage(newLanguage);
            }
            else
            {
                new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
            }
            
        }

        /// <summary>
        /// Turns the tour RFID pop-up on. The device is sent TourRFIDPopup.Unauthorised as the "on"
        /// value, while unchecking sends TourRFIDPopup.Off.
        /// </summary>
        private void chkUpdateTourPopup_Checked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                _isInitializing = true;
                chkUpdateTourPopup.IsChecked = false;
                _isInitializing = false;
                return;
            }

            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("TourRFIDPopUp"),
                                          "No",
                                          "Yes");
            Properties.Settings.Default.DeviceSetTourRFIDPopUp = true;
            Properties.Settings.Default.Save();

            if (beldalixDevice.isConnected)
            {
                DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                beldalixDeviceFunc.setSystemTourRFIDPopUp((short)Classes.Globals.TourRFIDPopup.Unauthorised);
            }
            else
            {
                new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
            }
        }

        /// <summary>
        /// Users below Supervisor get the stored format selected again by its Tag. The event this
        /// raises comes back here and finds nothing new to change.
        /// </summary>
        private void cmbDateFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                string dateFormat = Properties.Settings.Default.AppDeviceDateFormat;
                
                for (int i = 0; i < cmbDateFormat.Items.Count; i++)
                {
                    if (cmbDateFormat.Items[i] is ComboBoxItem item && item.Tag.ToString() == dateFormat)
                    {
                        cmbDateFormat.SelectedIndex = i;
                        return;
                    }
                }

                return;
            }

            // Only a ComboBoxItem selection is logged and saved, and the audit record keeps the
            // old and new Tag strings.
            if (cmbDateFormat.SelectedItem is ComboBoxItem selectedItem)
            {
                beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                              (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                              Classes.Localisation.GetResourceString("Settings"),
                                              Classes.Localisation.GetResourceString("DateFormat"),
                                              Properties.Settings.Default.AppDeviceDateFormat,
                                              selectedItem.Tag.ToString());

                Properties.Settings.Default.AppDeviceDateFormat = selectedItem.Tag.ToString();
                Properties.Settings.Default.Save();

                if (beldalixDevice.isConnected)
                {
                    DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                    int selectedIndex = cmbDateFormat.SelectedIndex;
                    // The device takes a 1-based format number taken from the list position, so
                    // the item order decides what is sent: the first item sends 1 and the third
                    // sends 3.
                    beldalixDeviceFunc.SetSystemDateFormat(Convert.ToInt16(selectedIndex + 1));
                }
                else
                {
                    new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
                }
            }

        }

        /// <summary>
        /// Turns the tour RFID pop-up off, using the same revert, audit, save and send steps as its
        /// Checked counterpart.
        /// </summary>
        private void chkUpdateTourPopup_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) { return; }

            if (!UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                _isInitializing = true;
                chkUpdateTourPopup.IsChecked = true;
                _isInitializing = false;
                return;
            }

            beldalixDB.AddAuditLogRecord_Edit((int)Classes.Globals.AuditTrailModules.Device,
                                          (int)Classes.Globals.AuditTrailModuleEvents.Settings,
                                          Classes.Localisation.GetResourceString("Settings"),
                                          Classes.Localisation.GetResourceString("TourRFIDPopUp"),
                                          "Yes",
                                          "No");
            Properties.Settings.Default.DeviceSetTourRFIDPopUp = false;
            Properties.Settings.Default.Save();
            
            if (beldalixDevice.isConnected)
            {
                DeviceFunctions beldalixDeviceFunc = new DeviceFunctions();
                beldalixDeviceFunc.setSystemTourRFIDPopUp((short)Classes.Globals.TourRFIDPopup.Off);
            }
            else
            {new MessageDialog(Classes.Localisation.GetResourceString("Information"), Classes.Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();}
        }
        #endregion

        /// <summary>
        /// Asks for confirmation and then resets the device; closing the dialog or answering No
        /// leaves the device untouched.
        /// </summary>
        private void btnResetDevice_Click(object sender, RoutedEventArgs e)
        {
            //Confirm Delete
            MessageDialog confirmDlg = new MessageDialog(Classes.Localisation.GetResourceString("Warning"), "This will clear all data from the device, Continue?", MessageBoxButton.YesNo);
            confirmDlg.ShowDialog();
            // DialogResult is null when the dialog closes without a choice, so only an explicit
            // true goes ahead.
            if (confirmDlg.DialogResult.HasValue && confirmDlg.DialogResult.Value)
            {
                Classes.DeviceFunctions deviceFuncs = new Classes.DeviceFunctions();

                // A return value of 0 from ResetDevice counts as success, and any other value is
                // reported as a failure.
                if (deviceFuncs.ResetDevice() == 0)
                {
                    new MessageDialog(Classes.Localisation.GetResourceString("Information"), "Device reset successful").ShowDialog();
                }
                else
                {
                    new MessageDialog(Classes.Localisation.GetResourceString("Error"), "Device reset failed").ShowDialog();
                }               
            }
        }
    }
}
