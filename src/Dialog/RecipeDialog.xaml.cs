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
    /// 0 creates a new recipe; 1 edits the one whose ID was passed to the constructor. Loaded
    /// switches to 1 when that ID is non-zero.
    /// </summary>
    public int operationMode;

    public int recipeInterval;

    private Device roamConn = Device.GetInstance();

    private int originalFlowRate;

    private int originalInterval;

    private int originalNoRuns;

    private string originalRecipeName;

    private int originalTargetVolume;

    private int recipeID;

    private string sRecipeFlowRate;

    private string sRecipeName;

    private string sRecipeRunMode;

    public RecipeDialog(int recipeID = 0)
    {
        InitializeComponent();
        base.DataContext = DeviceChanges.Instance;
        this.recipeID = recipeID;
        // One run is the default, so the helper starts with the continuous-sample text.
        txtHelperNoRuns.Text = Localisation.GetResourceString("ContinuousSample");
        Loaded += RecipeDialog_Loaded;
    }

    /// <summary>
    /// Splits seconds into the three interval boxes, e.g. 3725 becomes 1 h, 2 min, 5 s.
    /// </summary>
    public void DisplayTimeFromSeconds(int totalSeconds)
    {
        int num = totalSeconds / 3600;
        int num2 = totalSeconds % 3600 / 60;
        int num3 = totalSeconds % 60;
        txtHours.Text = num.ToString();
        txtMinutes.Text = num2.ToString();
        txtSeconds.Text = num3.ToString();
    }

    private void BtnClick_Cancel(object sender, RoutedEventArgs e)
    {
        Dispatcher.Invoke(Close);
    }

    private void BtnClick_Save(object sender, RoutedEventArgs e)
    {
        Database instance = Database.GetInstance();
        instance.DBConnect();
        beldalixDBConn = instance.GetConnectionSingleton();
        int flowRateType = 0;
        // Empty or unparseable text leaves 0, which the checks below reject.
        int.TryParse(txtTargetVolume.Text, out var result);
        int.TryParse(txtNoRuns.Text, out var result2);
        if (cboFlowRate.SelectedIndex == 0)
        {
            flowRateType = 0;
        }
        else
        {
            flowRateType = 1;
        }
        if (result == 0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("TargetVolumeValidation")).ShowDialog();
            return;
        }
        if (result2 < 1 || result2 > 99)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("NoRunsValidation")).ShowDialog();
            return;
        }
        // The interval only matters for intermittent runs. With one run the boxes are forced to
        // zero.
        if (result2 > 1 && !ValidateInterval())
        {
            return;
        }
        // Volumes under 1000 L need confirmation. Only a false result stops the save; a null
        // result continues.
        if (result < 1000)
        {
            MessageDialog messageDialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("TargetVolumeWarning"), MessageBoxButton.YesNo);
            messageDialog.ShowDialog();
            bool? dialogResult = messageDialog.DialogResult;
            if (dialogResult == false)
            {
                return;
            }
        }
        double result3 = 0.0;
        double result4 = 0.0;
        double result5 = 0.0;
        double.TryParse(txtHours.Text, out result3);
        double.TryParse(txtMinutes.Text, out result4);
        double.TryParse(txtSeconds.Text, out result5);
        // Interval in whole seconds, e.g. 1 h 2 min 5 s gives 3725. It is zero for a single run.
        int num = Convert.ToInt32(result3 * 3600.0 + result4 * 60.0 + result5);
        if (result2 > 1)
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
        // The name is also the uniqueness key checked below, e.g. "2000L Intermittent 100 L/min".
        sRecipeName = $"{txtTargetVolume.Text}L {sRecipeRunMode} {sRecipeFlowRate} L/min";
        if (operationMode == 0)
        {
            // A lookup result of 0 means no recipe has this name yet.
            if (instance.GetLibraryRecipeID(sRecipeName) == 0)
            {
                recipeID = instance.AddLibaryRecipe(sRecipeName, flowRateType, num, result2, result);
                // The database keeps the unlocalised name. The collection and the audit log get
                // the localised one.
                sRecipeName = instance.localiseRecipeName(sRecipeName);
                Collections.AddLibraryRecipe(recipeID, sRecipeName, flowRateType, num, result2, result);
                instance.AddAuditLogRecord_Create(50, 10, sRecipeName);
            }
            else
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("RecipeExists")).ShowDialog();
                return;
            }
        }
        else if (operationMode == 1)
        {
            int libraryRecipeID = instance.GetLibraryRecipeID(sRecipeName);
            // A name match on this same recipe is allowed, so saving without changing the name
            // still works.
            if (libraryRecipeID != recipeID && libraryRecipeID != 0)
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("RecipeExists")).ShowDialog();
                return;
            }
            instance.UpdateLibraryRecipe(recipeID, sRecipeName, flowRateType, num, result2, result);
            string localisedRecipeName = instance.localiseRecipeName(sRecipeName);
            Collections.UpdateLibraryRecipe(recipeID, localisedRecipeName, flowRateType, num, result2, result);
            // Audit entries use the name from before the edit, with one entry per changed field.
            if (originalFlowRate != flowRateType)
            {
                instance.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("FlowRate"), GlobalConverters.GetFlowRateStr(originalFlowRate), GlobalConverters.GetFlowRateStr(flowRateType));
            }
            if (originalInterval != num)
            {
                instance.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("Interval"), originalInterval + "Secs", num + "Secs");
            }
            if (originalNoRuns != result2)
            {
                instance.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("NoOfRuns"), originalNoRuns.ToString(), result2.ToString());
            }
            if (originalTargetVolume != result)
            {
                instance.AddAuditLogRecord_Edit(50, 10, originalRecipeName, Localisation.GetResourceString("TargetVolume"), originalTargetVolume + "L", result + "L");
            }
            // Tours that use this recipe take the new name: unlocalised in the database, localised
            // in the in-memory collection.
            foreach (LibraryToursTbl item in instance.GetLibraryToursByRecipeID(recipeID))
            {
                instance.UpdateLibraryTourRecipe(item.LibraryTourID, sRecipeName, recipeID);
                Collections.UpdateLibraryTourRecipe(item.LibraryTourID, localisedRecipeName, recipeID);
            }
        }
        // Setting DialogResult closes a dialog shown with ShowDialog and tells the caller the save
        // happened.
        base.DialogResult = true;
    }

    /// <summary>
    /// Shortest allowed gap between runs, in minutes: run time (volume / flow / runs) plus 10 s.
    /// E.g. 1000 L at 50 L/min over 2 runs is 10 min, so (600 + 10) / 60 gives 10.17.
    /// </summary>
    private double CalcMinInterval()
    {
        int selectedIndex = cboFlowRate.SelectedIndex;
        // Writes 0 back into empty boxes, so later parses see a number.
        if (txtTargetVolume.Text == "")
        {
            txtTargetVolume.Text = "0";
        }
        if (txtNoRuns.Text == "")
        {
            txtNoRuns.Text = "0";
        }
        int.TryParse(txtTargetVolume.Text, out var result);
        int.TryParse(txtNoRuns.Text, out var result2);
        // Index 0 is 50 L/min and any other index is 100 L/min, matching the combo box items.
        double num = (double)result / (double)((selectedIndex != 0) ? 100 : 50) / (double)result2;
        return Math.Round((num * 60.0 + 10.0) / 60.0, 2);
    }

    private void dialogueKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            BtnClick_Cancel(sender, e);
        }
    }

    private void DisplayMinInterval(double minsSamplePeriod)
    {
        // A value of 0 clears the hint.
        if (minsSamplePeriod == 0.0)
        {
            txtHelperNoRuns.Text = "";
            return;
        }
        // Rounded up to whole seconds, e.g. 10.17 min gives 610.2, then 611 s, shown as 0H, 10M,
        // 11 Seconds.
        int num = (int)Math.Ceiling(minsSamplePeriod * 60.0);
        int num2 = num / 3600;
        int num3 = num % 3600 / 60;
        int num4 = num % 60;
        int.TryParse(txtNoRuns.Text, out var result);
        // The hint only applies to intermittent sampling.
        if (result > 1)
        {
            txtHelperNoRuns.Text = $"{Localisation.GetResourceString("MinIntervalTime")} {num2}H, {num3}M, {num4} {Localisation.GetResourceString("Seconds")}";
        }
        else
        {
            txtHelperNoRuns.Text = "";
        }
    }

    /// <summary>
    /// Enter saves and Escape cancels from any input field and from the Save button.
    /// </summary>
    private void fieldKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            BtnClick_Save(sender, e);
        }
        else if (e.Key == Key.Escape)
        {
            BtnClick_Cancel(sender, e);
        }
    }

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
        // Blocks typed input that contains no digit.
        e.Handled = !Regex.IsMatch(e.Text, "[0-9]");
    }

    private void RecipeDialog_Loaded(object sender, RoutedEventArgs e)
    {
        // A non-zero ID switches to edit mode and fills the fields before focus is set.
        if (recipeID != 0)
        {
            operationMode = 1;
            LoadRecipe(recipeID);
        }
        txtTargetVolume.Focus();
    }

    private void sliderNoRuns_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // ValueChanged can fire while the XAML is still loading, before the text boxes it touches
        // exist.
        if (!base.IsLoaded)
        {
            return;
        }
        // Keeps run counts whole. Setting Value re-enters this handler with the rounded value.
        if (sliderNoRuns.Value % 1.0 != 0.0)
        {
            sliderNoRuns.Value = Math.Round(sliderNoRuns.Value);
        }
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
        if (!base.IsLoaded)
        {
            return;
        }
        if (cboFlowRate.SelectedItem is ListBoxItem listBoxItem)
        {
            _ = listBoxItem.Content.ToString();
            // Skipped when the minimum is not positive, e.g. with no target volume, which leaves
            // the current hint in place.
            if (CalcMinInterval() > 0.0)
            {
                DisplayMinInterval(CalcMinInterval());
            }
        }
    }

    private void txtNoRuns_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        // Clamps to 1–99 and lets the slider handler write the value back, e.g. 150 becomes 99.
        if (int.TryParse(txtNoRuns.Text, out var result))
        {
            if (result > 99)
            {
                result = 99;
            }
            if (result < 1)
            {
                result = 1;
            }
            sliderNoRuns.Value = result;
        }
        else
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInput1-99")).ShowDialog();
        }
    }

    private void txtTargetVolume_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        if (base.IsLoaded && CalcMinInterval() > 0.0)
        {
            DisplayMinInterval(CalcMinInterval());
        }
    }

    /// <summary>
    /// Checks the interval boxes and that the gap is at least CalcMinInterval. Empty boxes count as
    /// 0.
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
        double result = 0.0;
        double result2 = 0.0;
        double result3 = 0.0;
        bool flag = double.TryParse(txtHours.Text, out result);
        bool flag2 = double.TryParse(txtMinutes.Text, out result2);
        bool flag3 = double.TryParse(txtSeconds.Text, out result3);
        if (!flag || !flag2 || !flag3)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputHMS")).ShowDialog();
            return false;
        }
        // Hours must be 0–3; minutes and seconds must be 0–59.
        if (result < 0.0 || result > 3.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputH")).ShowDialog();
            return false;
        }
        if (result2 < 0.0 || result2 > 59.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputM")).ShowDialog();
            return false;
        }
        if (result3 < 0.0 || result3 > 59.0)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("InvalidInputS")).ShowDialog();
            return false;
        }
        // Converts to minutes, e.g. 1 h 2 min 30 s gives 62.5. It is compared with the minimum
        // rounded to two decimals, so 10 min 10 s (10.167) fails against 10.17 while 10 min 11 s
        // passes.
        double num = result * 60.0 + result2 + result3 / 60.0;
        double minsSamplePeriod = CalcMinInterval();
        int num2 = (int)Math.Ceiling(minsSamplePeriod * 60.0);
        int num3 = num2 / 3600;
        int num4 = num2 % 3600 / 60;
        int num5 = num2 % 60;
        if (num < minsSamplePeriod)
        {
            new MessageDialog(Localisation.GetResourceString("Information"), $"{Localisation.GetResourceString("MinIntervalTime")} {num3}H, {num4}M {num5} {Localisation.GetResourceString("Seconds")}").ShowDialog();
            return false;
        }
        return true;
    }
}
