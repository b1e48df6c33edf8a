/*
 * Lets the user create a library recipe or, when given a nonzero recipe ID, edit an existing one.
 * The Loaded handler chooses the mode, and in edit mode it fills the controls and keeps a snapshot
 * of the stored values. As the user types, the slider, combo box and key handlers keep the run
 * count, interval fields and minimum-interval hint in step. Save validates the inputs and derives
 * the recipe name from volume, run mode and flow rate. It then enforces that name's uniqueness and
 * writes to the database, the in-memory collections and the audit log.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using soldaNix.Classes;
using soldaNix.Models;
using SQLite;

namespace soldaNix.Dialog;

public partial class RecipeDialog : Window
{
    public SQLiteConnection beldalixDBConn;

    /// <summary>
    /// 0 means create and 1 means edit. The Loaded handler sets it to 1 when a recipe ID was
    /// passed, and save branches on it.
    /// </summary>
    public int operationMode;

    public int recipeInterval;

    private Device roamConn = Device.GetInstance();

    /// <summary>
    /// The original* fields hold the stored recipe as loaded in edit mode. Save compares them with
    /// the new values and writes one audit record per changed field, labelled with the original
    /// name.
    /// </summary>
    private int originalFlowRate;

    private int originalInterval;

    private int originalNoRuns;

    private string originalRecipeName;

    private int originalTargetVolume;

    /// <summary>
    /// Zero means there is no recipe to load. In create mode, save replaces it with the ID the
    /// database assigns.
    /// </summary>
    private int recipeID;

    private string sRecipeFlowRate;

    /// <summary>
    /// Built by save from target volume, run mode and flow rate. It doubles as the uniqueness key,
    /// so two recipes that differ only in interval, or only in a run count above one, clash.
    /// </summary>
    private string sRecipeName;

    private string sRecipeRunMode;

    public RecipeDialog(int recipeID = 0)
    {
        InitializeComponent();
        DataContext = DeviceChanges.Instance;
        this.recipeID = recipeID;
        // Starts with the single-run hint, the same text the slider handler shows for one run.
        txtHelperNoRuns.Text = Localisation.GetResourceString("ContinuousSample");
        // Mode selection and loading are deferred to Loaded, when IsLoaded is already true, so the
        // change handlers triggered by LoadRecipe run instead of returning early.
        Loaded += RecipeDialog_Loaded;
    }

    /// <summary>
    /// Splits a count of seconds into the hour, minute and second boxes. For example, 3725 gives 1,
    /// 2 and 5, since 3725 % 3600 = 125 and 125 / 60 = 2.
    /// </summary>
    public void DisplayTimeFromSeconds(int totalSeconds)
    {
        int hours = totalSeconds / 3600;
        int minutes = totalSeconds % 3600 / 60;
        int seconds = totalSeconds % 60;
        txtHours.Text = hours.ToString();
        txtMinutes.Text = minutes.ToString();
        txtSeconds.Text = seconds.ToString();
    }

    private void BtnClick_Cancel(object sender, RoutedEventArgs e)
    {
        // Dispatcher.Invoke runs Close synchronously on the window's UI thread.
        Dispatcher.Invoke(Close);
    }

    private void BtnClick_Save(object sender, RoutedEventArgs e)
    {
        Database database = Database.GetInstance();
        database.DBConnect();
        beldalixDBConn = database.GetConnectionSingleton();
        int flowRateType = 0;
        int.TryParse(txtTargetVolume.Text, out var targetVolume);
        int.TryParse(txtNoRuns.Text, out var noRuns);
        // Index 0 is the 50 L/min rate and any other index is the 100 L/min rate, matching
        // CalcMinInterval.
        if (cboFlowRate.SelectedIndex == 0)
        {
            flowRateType = 0;
        }
        else
        {
            flowRateType = 1;
        }
        // Checks run in order and stop at the first failure: a nonzero volume (unparsable text
        // counts as 0), then 1 to 99 runs, then a valid interval only when there is more than one
        // run.
        if (targetVolume == 0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("TargetVolumeValidation")).ShowDialog();
            return;
        }
        if (noRuns < 1 || noRuns > 99)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("NoRunsValidation")).ShowDialog();
            return;
        }
        if (noRuns > 1 && !ValidateInterval())
        {
            return;
        }
        // Volumes under 1000 L need confirmation. Only an explicit No cancels, so a null result
        // from closing the prompt another way carries on.
        if (targetVolume < 1000)
        {
            MessageDialog messageDialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("TargetVolumeWarning"), MessageBoxButton.YesNo);
            messageDialog.ShowDialog();
            bool? dialogResult = messageDialog.DialogResult;
            if (dialogResult == false)
            {
                return;
            }
        }
        double.TryParse(txtHours.Text, out double hours);
        double.TryParse(txtMinutes.Text, out double minutes);
        double.TryParse(txtSeconds.Text, out double seconds);
        // Interval in whole seconds, with Convert.ToInt32 rounding to nearest; 1 h, 2 min, 5 s
        // gives 3725. With one run the slider handler has zeroed the fields, so this gives 0.
        int interval = Convert.ToInt32(hours * 3600.0 + minutes * 60.0 + seconds);
        if (noRuns > 1)
        {
            sRecipeRunMode = "Intermittent";
        }
        else
        {
            sRecipeRunMode = "Continuous";
        }
        if (flowRateType == 0)
        {
            sRecipeFlowRate = "50";
        }
        else
        {
            sRecipeFlowRate = "100";
        }
        // The name uses the raw volume text, so 2000 L with 3 runs at the second rate reads "2000L
        // Intermittent 100 L/min".
        sRecipeName = $"{txtTargetVolume.Text}L {sRecipeRunMode} {sRecipeFlowRate} L/min";
        if (operationMode == 0)
        {
            // A lookup result of 0 is treated as meaning no recipe has this name.
            if (database.GetLibraryRecipeID(sRecipeName) == 0)
            {
                recipeID = database.AddLibraryRecipe(sRecipeName, flowRateType, interval, noRuns, targetVolume);
                // The database stores the unlocalised name, while the in-memory collection and the
                // audit record get the localised one.
                sRecipeName = database.localiseRecipeName(sRecipeName);
                Collections.AddLibraryRecipe(recipeID, sRecipeName, flowRateType, interval, noRuns, targetVolume);
                database.AddAuditLogRecord_Create(50, 10, sRecipeName);
            }
            else
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("RecipeExists")).ShowDialog();
                return;
            }
        }
        else if (operationMode == 1)
        {
            int libraryRecipeID = database.GetLibraryRecipeID(sRecipeName);
            // A name clash is allowed only with the recipe being edited, so saving without
            // changing volume, mode or rate succeeds.
            if (libraryRecipeID != recipeID && libraryRecipeID != 0)
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("RecipeExists")).ShowDialog();
                return;
            }
            database.UpdateLibraryRecipe(recipeID, sRecipeName, flowRateType, interval, noRuns, targetVolume);
            string localisedRecipeName = database.localiseRecipeName(sRecipeName);
            Collections.UpdateLibraryRecipe(recipeID, localisedRecipeName, flowRateType, interval, noRuns, targetVolume);
            // Audit records are written per changed field after the update, and each cites the
            // name from before the edit.
            if (originalFlowRate != flowRateType)
            {
                database.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("FlowRate"), GlobalConverters.GetFlowRateStr(originalFlowRate), GlobalConverters.GetFlowRateStr(flowRateType));
            }
            if (originalInterval != interval)
            {
                database.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("Interval"), originalInterval + "Secs", interval + "Secs");
            }
            if (originalNoRuns != noRuns)
            {
                database.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("NoOfRuns"), originalNoRuns.ToString(), noRuns.ToString());
            }
            if (originalTargetVolume != targetVolume)
            {
                database.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("TargetVolume"), originalTargetVolume + "L", targetVolume + "L");
            }
            // Tours that use this recipe take the new name: unlocalised in the database, localised
            // in the in-memory collection.
            foreach (LibraryToursTbl item in database.GetLibraryToursByRecipeID(recipeID))
            {
                database.UpdateLibraryTourRecipe(item.LibraryTourID, sRecipeName, recipeID);
                Collections.UpdateLibraryTourRecipe(item.LibraryTourID, localisedRecipeName, recipeID);
            }
        }
        // Setting DialogResult closes the window and reports success to the ShowDialog caller.
        // Every failed check above returns before this, leaving the dialog open.
        DialogResult = true;
    }

    /// <summary>
    /// Returns the shortest allowed interval in minutes: the time one run takes (volume / rate /
    /// runs) plus 10 seconds, rounded to two places. With 1000 L at 50 L/min over 4 runs a run
    /// takes 5 minutes, so (300 + 10) / 60 = 5.17.
    /// </summary>
    private double CalcMinInterval()
    {
        int selectedIndex = cboFlowRate.SelectedIndex;
        // Empty volume or run boxes are written back to the UI as "0" before parsing. Callers run
        // this on keystrokes and selection changes.
        if (txtTargetVolume.Text == "")
        {
            txtTargetVolume.Text = "0";
        }
        if (txtNoRuns.Text == "")
        {
            txtNoRuns.Text = "0";
        }
        int.TryParse(txtTargetVolume.Text, out var targetVolume);
        int.TryParse(txtNoRuns.Text, out var noRuns);
        double runMinutes = (double)targetVolume / (selectedIndex != 0 ? 100 : 50) / noRuns;
        return Math.Round((runMinutes * 60.0 + 10.0) / 60.0, 2);
    }

    private void dialogueKeyDown(object sender, KeyEventArgs e)
    {
        // Escape anywhere in the dialog cancels.
        if (e.Key == Key.Escape)
        {
            BtnClick_Cancel(sender, e);
        }
    }

    /// <summary>
    /// Shows the minimum as hours, minutes and seconds, rounded up to a whole second so an interval
    /// entered at the shown minimum passes ValidateInterval. For example, 5.17 minutes gives 310.2,
    /// so 311 seconds, shown as 0H, 5M, 11. The hint is cleared for zero and when there is at most
    /// one run.
    /// </summary>
    private void DisplayMinInterval(double minsSamplePeriod)
    {
        if (minsSamplePeriod == 0.0)
        {
            txtHelperNoRuns.Text = "";
            return;
        }
        int intervalSeconds = (int)Math.Ceiling(minsSamplePeriod * 60.0);
        int hours = intervalSeconds / 3600;
        int minutes = intervalSeconds % 3600 / 60;
        int seconds = intervalSeconds % 60;
        int.TryParse(txtNoRuns.Text, out var noRuns);
        if (noRuns > 1)
        {
            txtHelperNoRuns.Text = $"{Localisation.GetResourceString("MinIntervalTime")} {hours}H, {minutes}M, {seconds} {Localisation.GetResourceString("Seconds")}";
        }
        else
        {
            txtHelperNoRuns.Text = "";
        }
    }

    private void fieldKeyDown(object sender, KeyEventArgs e)
    {
        // Enter in a field saves with the same checks as the button, and Escape cancels.
        if (e.Key == Key.Enter)
        {
            BtnClick_Save(sender, e);
        }
        else if (e.Key == Key.Escape)
        {
            BtnClick_Cancel(sender, e);
        }
    }

    /// <summary>
    /// Fills the controls from the stored recipe and snapshots its values for the edit audit.
    /// Setting the combo box and slider can fire their change handlers; with one run, the slider
    /// handler then zeroes the interval boxes just filled.
    /// </summary>
    private void LoadRecipe(int recipeID)
    {
        LibraryRecipesTbl libraryRecipe = Database.GetInstance().GetLibraryRecipe(recipeID);
        txtTargetVolume.Text = libraryRecipe.LibraryRecipeTargetVolume.ToString();
        cboFlowRate.SelectedIndex = libraryRecipe.LibraryRecipeFlowRate;
        recipeInterval = libraryRecipe.LibraryRecipeInterval;
        DisplayTimeFromSeconds(libraryRecipe.LibraryRecipeInterval);
        sliderNoRuns.Value = libraryRecipe.LibraryRecipeNoRuns;
        originalInterval = libraryRecipe.LibraryRecipeInterval;
        originalFlowRate = libraryRecipe.LibraryRecipeFlowRate;
        originalNoRuns = libraryRecipe.LibraryRecipeNoRuns;
        originalTargetVolume = libraryRecipe.LibraryRecipeTargetVolume;
        originalRecipeName = libraryRecipe.LibraryRecipeName;
    }

    private void NumericOnly(object sender, TextCompositionEventArgs e)
    {
        // Marks the input handled, so it is dropped, unless it contains a digit. A typed character
        // therefore gets through only if it is a digit.
        e.Handled = !Regex.IsMatch(e.Text, "[0-9]");
    }

    private void RecipeDialog_Loaded(object sender, RoutedEventArgs e)
    {
        if (recipeID != 0)
        {
            operationMode = 1;
            LoadRecipe(recipeID);
        }
        txtTargetVolume.Focus();
    }

    /// <summary>
    /// Keeps the slider, the run-count box and the interval fields in step.
    /// </summary>
    private void sliderNoRuns_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!IsLoaded)
        {
            return;
        }
        // A fractional value is rounded. Setting it re-enters this handler with the whole number
        // before this call continues.
        if (sliderNoRuns.Value % 1.0 != 0.0)
        {
            sliderNoRuns.Value = Math.Round(sliderNoRuns.Value);
        }
        // More than one run enables the interval and shows the minimum. Exactly one run disables
        // and zeroes the interval and shows the single-run hint. Values below 1 change nothing.
        if (sliderNoRuns.Value > 1.0)
        {
            txtHours.IsEnabled = true;
            txtMinutes.IsEnabled = true;
            txtSeconds.IsEnabled = true;
            txtNoRuns.Text = sliderNoRuns.Value.ToString();
            DisplayMinInterval(CalcMinInterval());
        }
        else if (sliderNoRuns.Value == 1.0)
        {
            txtHours.IsEnabled = false;
            txtMinutes.IsEnabled = false;
            txtSeconds.IsEnabled = false;
            txtHours.Text = "0";
            txtMinutes.Text = "0";
            txtSeconds.Text = "0";
            txtHelperNoRuns.Text = Localisation.GetResourceString("ContinuousSample");
            txtNoRuns.Text = sliderNoRuns.Value.ToString();
        }
    }

    private void txtFlowRate_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!IsLoaded)
        {
            return;
        }
        // Acts only when the selection is a ListBoxItem, and updates the hint only for a positive
        // minimum interval.
        if (cboFlowRate.SelectedItem is ListBoxItem)
        {
            if (CalcMinInterval() > 0.0)
            {
                DisplayMinInterval(CalcMinInterval());
            }
        }
    }

    private void txtNoRuns_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Typed counts are clamped to 1–99 and pushed to the slider, whose handler rewrites the
        // box and hint; 150 becomes 99, for example. Text that does not parse, including an
        // emptied box, shows an error on that key release.
        if (int.TryParse(txtNoRuns.Text, out var noRuns))
        {
            if (noRuns > 99)
            {
                noRuns = 99;
            }
            if (noRuns < 1)
            {
                noRuns = 1;
            }
            sliderNoRuns.Value = noRuns;
        }
        else
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInput1-99")).ShowDialog();
        }
    }

    private void txtTargetVolume_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Recomputes the minimum-interval hint as the volume is typed, once the window has loaded.
        if (IsLoaded && CalcMinInterval() > 0.0)
        {
            DisplayMinInterval(CalcMinInterval());
        }
    }

    /// <summary>
    /// Checks the interval fields for an intermittent recipe. Empty boxes become "0", and each part
    /// must parse and lie in range (hours 0–3, minutes and seconds 0–59). The total must also reach
    /// CalcMinInterval's minimum, and each failure shows its own message and returns false.
    /// </summary>
    private bool ValidateInterval()
    {
        if (txtHours.Text == "")
        {
            txtHours.Text = "0";
        }
        if (txtMinutes.Text == "")
        {
            txtMinutes.Text = "0";
        }
        if (txtSeconds.Text == "")
        {
            txtSeconds.Text = "0";
        }
        bool hoursValid = double.TryParse(txtHours.Text, out double hours);
        bool minutesValid = double.TryParse(txtMinutes.Text, out double minutes);
        bool secondsValid = double.TryParse(txtSeconds.Text, out double seconds);
        if (!hoursValid || !minutesValid || !secondsValid)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputHMS")).ShowDialog();
            return false;
        }
        if (hours < 0.0 || hours > 3.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputH")).ShowDialog();
            return false;
        }
        if (minutes < 0.0 || minutes > 59.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputM")).ShowDialog();
            return false;
        }
        if (seconds < 0.0 || seconds > 59.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputS")).ShowDialog();
            return false;
        }
        // Total interval in minutes, compared with the minimum. Against a 5.17 minimum, 5 min 11 s
        // gives about 5.18 and passes, while 5 min 10 s gives about 5.1667 and fails.
        double intervalMinutes = hours * 60.0 + minutes + seconds / 60.0;
        double minsSamplePeriod = CalcMinInterval();
        int minIntervalSeconds = (int)Math.Ceiling(minsSamplePeriod * 60.0);
        int minHours = minIntervalSeconds / 3600;
        int minMinutes = minIntervalSeconds % 3600 / 60;
        int minSeconds = minIntervalSeconds % 60;
        if (intervalMinutes < minsSamplePeriod)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), $"{Localisation.GetResourceString("MinIntervalTime")} {minHours}H, {minMinutes}M {minSeconds} {Localisation.GetResourceString("Seconds")}").ShowDialog();
            return false;
        }
        return true;
    }
}
