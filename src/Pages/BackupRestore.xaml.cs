/*
 * Backs up and restores the application's database and user settings as one zip archive, for admin
 * users only. Backup disconnects the shared database, copies the active database file and a JSON
 * dump of the settings into the temp folder, zips both under fixed entry names, then reconnects.
 * Restore disconnects, extracts those entries to the temp folder, applies the settings, overwrites
 * the active database file, then reconnects, reloads collections, resets device changes and runs
 * the database's update-and-verify check. Both handlers reconnect in their catch blocks, so an
 * error does not leave the database closed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Compression;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using soldaNix.Properties;
using soldaNix.Classes;
using soldaNix.Dialog;
using System.Linq;
using Newtonsoft.Json;

namespace soldaNix.Pages
{
	/// <summary>
	/// Interaction logic for BackupRestore.xaml
	/// </summary>
	public partial class BackupRestore : Page
	{
		/// <summary>
		/// Shared instance from GetInstance; the constructor connects it, and both handlers
		/// disconnect it before touching the database file and reconnect it afterwards.
		/// </summary>
		Database beldalixDB = Database.GetInstance();

		public BackupRestore()
		{
			InitializeComponent();
			beldalixDB.DBConnect();
		}

		/// <summary>
		/// Returns the CRC-32 of the whole array as an unsigned integer, computed by
		/// System.IO.Hashing.
		/// </summary>
		public static uint CalculateCrc(byte[] data)
		{
			return System.IO.Hashing.Crc32.HashToUInt32(data);
		}

		private void btnBackup_Click(object sender, RoutedEventArgs e)
		{
			// A user without admin level gets no dialog, and nothing happens.
			if (!UserSession.HasRequiredLevel(Globals.UserLevels.Admin)) return;

			// The suggested name carries the current local time as year, month and day, an
			// underscore, then hours, minutes and seconds, so repeated backups get distinct
			// default names.
			var saveFileDialog = new SaveFileDialog
			{
				Filter = "Binary files (*.zip)|*.zip|All files (*.*)|*.*",
				DefaultExt = "zip",
				FileName = $"beldaLixBackup_{DateTime.Now:yyyyMMdd_HHmmss}.zip"
			};

			if (saveFileDialog.ShowDialog() == true)
			{
				try
				{
					string backupFilePath = saveFileDialog.FileName;
					string zipFileName = Path.GetFileName(backupFilePath);
					string tempDirectory = Path.GetTempPath();
					string sourceDirectory = Path.GetDirectoryName(Settings.Default.AppActiveDatabasePath);
					string activeDBFile = Path.GetFileName(Settings.Default.AppActiveDatabasePath);
					// GetTempPath returns a path that ends in a separator, so plain concatenation
					// works: with temp "C:\Temp\" and database "D:\data\lib.db" the copy goes to
					// "C:\Temp\lib.db".
					string tempDBFilePath = tempDirectory + activeDBFile;

					// add audit log entry
					beldalixDB.AddAuditLogRecord_Action(110, Localisation.GetResourceString("AuditLogBackupCreated") + " " + saveFileDialog.FileName, GlobalConverters.OperationAction, 30);

					// detach db
					beldalixDB.DBDisconnect();

					// copy file to temp location
					File.Copy(Settings.Default.AppActiveDatabasePath, tempDBFilePath, true);
					// The settings JSON is written to the same temp folder as the database copy,
					// so both can be zipped from there.
					string tempSettingsFilePath = tempDirectory + "userSettings.json";

					// backup user settings
					BackupUserSettings(tempSettingsFilePath);

					// create zip file
					using (FileStream zipFile = new FileStream(backupFilePath, FileMode.Create, FileAccess.Write))
					{
						// Disposing the archive before the stream writes the zip's central
						// directory; the entry names are the database file's own name and
						// "userSettings.json", which restore looks up.
						using (ZipArchive archive = new ZipArchive(zipFile, ZipArchiveMode.Create))
						{
							archive.CreateEntryFromFile(tempDBFilePath, activeDBFile);
							archive.CreateEntryFromFile(tempSettingsFilePath, "userSettings.json");
						}
					}

					// remove the temp db file
					File.Delete(tempDBFilePath);
					File.Delete(tempSettingsFilePath);

					// reattach db
					beldalixDB.DBConnect();
					var messageDialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("BackupSuccess"), MessageBoxButton.OK, false, "");
					messageDialog.ShowDialog();
				}
				catch (Exception ex)
				{
					// A failure after the disconnect above leaves the database closed.
					beldalixDB.DBConnect();
					MessageBox.Show(ex.Message, Localisation.GetResourceString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Puts each settings property's current value, keyed by its name, into an indented JSON
		/// object that RestoreUserSettings reads back.
		/// </summary>
		private void BackupUserSettings(string backupFilePath)
		{
			var settingsDict = new Dictionary<string, object>();
			foreach (SettingsProperty property in Settings.Default.Properties)
			{
				settingsDict.Add(property.Name, Settings.Default[property.Name]);
			}
			string json = JsonConvert.SerializeObject(settingsDict, Newtonsoft.Json.Formatting.Indented);
			File.WriteAllText(backupFilePath, json);
		}

		private void btnRestore_Click(object sender, RoutedEventArgs e)
		{
			if (!UserSession.HasRequiredLevel(Globals.UserLevels.Admin)) return;

			var openFileDialog = new OpenFileDialog
			{
				Filter = "Binary files (*.zip)|*.zip|All files (*.*)|*.*",
				DefaultExt = "zip"
			};

			if (openFileDialog.ShowDialog() == true)
			{
				// The database is disconnected before any file work; the catch below reconnects it
				// if a later step throws.
				beldalixDB.DBDisconnect();
				string backupFilePath = openFileDialog.FileName;
				var zipFileName = Path.GetFileName(backupFilePath);
				string tempDirectory = Path.GetTempPath();
				string zipFile = tempDirectory + @"\" + zipFileName;
				string activeDBFile = Path.GetFileName(Settings.Default.AppActiveDatabasePath);
				string tempDBFilePath = tempDirectory + @"\" + activeDBFile;
				string tempSettingsFilePath = tempDirectory + "userSettings.json";

				try
				{
					File.Copy(backupFilePath, zipFile, true);
					using (FileStream fstream = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
					{
						using (ZipArchive archive = new ZipArchive(fstream, ZipArchiveMode.Read))
						{
							// Entries are matched on Name, the last path segment, so a matching
							// file stored under a folder in the archive is still found; the first
							// match wins.
							var dbFileEntry = archive.Entries.FirstOrDefault(entry => entry.Name == activeDBFile);
							// A missing entry fails the restore before anything is replaced, so
							// a temp file left by an earlier restore is never copied in.
							if (dbFileEntry != null)
							{
								using (var dbStream = dbFileEntry.Open())
								{
									using (var fileStream = new FileStream(tempDBFilePath, FileMode.Create, FileAccess.Write))
									{
										dbStream.CopyTo(fileStream);
									}
								}
							}
							else
							{
								throw new FileNotFoundException("Database file not found in the backup.");
							}

							// The settings entry is optional: a backup without it restores only
							// the database and leaves the current settings unchanged.
							var settingsFileEntry = archive.Entries.FirstOrDefault(entry => entry.Name == "userSettings.json");
							if (settingsFileEntry != null)
							{
								using (var entryStream = settingsFileEntry.Open())
								{
									using (var fileStream = new FileStream(tempSettingsFilePath, FileMode.Create, FileAccess.Write))
									{
										entryStream.CopyTo(fileStream);
									}
								}

								// Settings are applied and saved before the database file is
								// overwritten, so a throw in RestoreUserSettings leaves the active
								// database as it was.
								RestoreUserSettings(tempSettingsFilePath);
							}

						}
					}

					// Overwrites the active database only after the archive has been fully read
					// and its stream closed.
					File.Copy(tempDBFilePath, Settings.Default.AppActiveDatabasePath, true);

					beldalixDB.DBConnect();
					// After reconnecting, in-memory collections are reloaded from the restored
					// file, and the shared device-changes instance becomes the DataContext and is
					// reset for all upload types.
					soldaNix.Models.Collections.PopulateLibraryCollectionsFromDB();

					var deviceChanges = DeviceChanges.Instance;
					DataContext = deviceChanges;
					deviceChanges.ResetDeviceChanges((int)Globals.DeviceDataUploadTypes.All);

					// Either way the audit entry goes into the restored database, recording
					// whether the update-and-verify step passed.
					if (beldalixDB.DBUpdateAndVerify())
					{
						var messageDialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("RestoreSuccess"), MessageBoxButton.OK, false, "");
						beldalixDB.AddAuditLogRecord_Action(110, Localisation.GetResourceString("AuditLogBackupRestored") + " " + openFileDialog.FileName, GlobalConverters.OperationAction, 30);
						messageDialog.ShowDialog();
					}
					else
					{
						var messageDialog = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("RestoreFailure"), MessageBoxButton.OK, false, "");
						beldalixDB.AddAuditLogRecord_Action(110, Localisation.GetResourceString("AuditLogBackupRestoreFailure") + " " + openFileDialog.FileName, GlobalConverters.OperationAction, 30);
						messageDialog.ShowDialog();
					}
					File.Delete(tempDBFilePath);
					File.Delete(tempSettingsFilePath);
				}
				catch (Exception ex)
				{
					var messageDialog = new MessageDialog(Localisation.GetResourceString("Error"), Localisation.GetResourceString("RestoreFailure") + ": " + ex.Message, MessageBoxButton.OK, false, "");
					// Reconnects so the failure can be written to the audit log, together with the
					// exception text and the chosen file.
					beldalixDB.DBConnect();
					beldalixDB.AddAuditLogRecord_Action(110, $"{Localisation.GetResourceString("AuditLogBackupRestoreFailure")} {Localisation.GetResourceString("Error")}: {ex.Message} {openFileDialog.FileName}", GlobalConverters.OperationAction, 30);
					messageDialog.ShowDialog();
				}
			}
		}

		private void RestoreUserSettings(string restoreFilePath)
		{
			// The exception is caught by the restore handler and shown as a restore failure.
			if (!File.Exists(restoreFilePath))
			{
				throw new FileNotFoundException("Settings restore file not found.");
			}

			string json = File.ReadAllText(restoreFilePath);
			// Newtonsoft yields plain JSON numbers, strings and booleans as primitives, such as
			// long for whole numbers. Convert.ChangeType then turns them into each property's
			// declared type, so a stored 5 becomes an int for an Int32 setting. A value it cannot
			// convert throws and ends the restore.
			var settingsDict = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);

			foreach (var kvp in settingsDict)
			{
				// A setting this version does not have is skipped.
				if (Settings.Default.Properties[kvp.Key] == null)
					continue;
				var propertyType = Settings.Default.Properties[kvp.Key].PropertyType;
				// The current window state and the database file in use are kept rather than taken
				// from the backup, so the restored database replaces the file in use.
				if (kvp.Key != "AppWindowState" && kvp.Key != "AppActiveDatabasePath")
				{
					object value = Convert.ChangeType(kvp.Value, propertyType);
					if (value != null)
					{
						Settings.Default[kvp.Key] = value;
					}
				}


			}
			// Persists the merged values; it is reached only if every conversion above succeeded.
			Settings.Default.Save();
		}
	}
}
