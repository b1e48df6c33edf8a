/*
 * Supplies WPF binding converters that turn bound values into display text: booleans and integer
 * flags into localized yes/no or success/failure words, DateTime values into text built from the
 * application's date and time format settings, and recipe IDs into recipe names looked up in a
 * shared collection. Each converter fetches its words from Classes.Localisation on every call, and
 * the reverse conversions compare against those same localized strings. Only the yes/no and
 * success/failure converters convert back; the date and recipe converters throw
 * NotSupportedException in that direction.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace soldaNix.Models
{
    /// <summary>
    /// Converter for Boolean values
    /// </summary>
    public class BoolToYesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b)
            {
                return b ? Classes.Localisation.GetResourceString("Yes") : Classes.Localisation.GetResourceString("No") ;
            }
            return Classes.Localisation.GetResourceString("InvalidValue");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s)
            {
                // The == comparison is exact and case-sensitive, so any text other than the
                // current localized "Yes" becomes false.
                return s == Classes.Localisation.GetResourceString("Yes"); 
            }
            return false;
        }
    }

    /// <summary>
    /// The DateTimeFormatConverter class implements the IValueConverter interface,
    /// which is part of the WPF data binding system. It converts a DateTime value to a string
    /// representation.
    /// </summary>
    public class DateTimeFormatConverter : IValueConverter
    {
        // Convert converts a DateTime value to a string representation.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime dateTimeValue = default;
            string dateFormat = Properties.Settings.Default.AppDateFormat;
            string timeFormat = Properties.Settings.Default.AppTimeFormat;
            // The combined pattern is the date format, a space, then the time format, both read
            // from settings on each call.
            string dateTimeFormat = dateFormat + " " + timeFormat;

            try
            {
                if (value is DateTime dt)
                {
                    dateTimeValue = dt;
                }
                else
                {
                    return "No Date";
                }
            }
            catch (Exception) { return "Date Conv Fail"; }

            // DateTime.MinValue, which is also default(DateTime), is treated as "no date" and
            // shown as an empty string rather than as a year-one date.
            if (dateTimeValue == DateTime.MinValue)
            {
                return "";
            }

            // A value at exactly midnight shows only the date part; for example 00:00:00 gives
            // just the date, while 00:00:01 gives date and time.
            if (dateTimeValue.TimeOfDay == TimeSpan.Zero) // Midnight (no time part)
            {
                return dateTimeValue.ToString(dateFormat);
            }
            else
            {
                return dateTimeValue.ToString(dateTimeFormat);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts a Device Recipe ID to its Device Recipe Name
    /// </summary>
    public class DeviceRecipeNameConverter : IValueConverter
    {
        /// <summary>
        /// Holds the collection instance present when the converter is constructed; items added to
        /// that instance later are found, but a later replacement of Collections.OCDeviceRecipes is
        /// not seen.
        /// </summary>
        private ObservableCollection<DeviceRecipes> _recipes;

        public DeviceRecipeNameConverter()
        {
            _recipes = Collections.OCDeviceRecipes;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int recipeId)
            {
                if (_recipes != null)
                {
                    // The first recipe with a matching ID wins, so a duplicate ID resolves to its
                    // earlier entry.
                    var recipe = _recipes.FirstOrDefault(r => r.DeviceRecipeID == recipeId);
                    return recipe?.DeviceRecipeName ?? Classes.Localisation.GetResourceString("Unknown");
                }
            }
            // A non-int value or a null collection gives "InvalidID", while a valid int with no
            // matching recipe gives "Unknown" above.
            return Classes.Localisation.GetResourceString("InvalidID");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class IntToSuccessFailureConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int i)
            {
                // Only exactly 1 counts as success; 0, 2 or -1 all show "Failure", as does a
                // non-int value.
                return i == 1 ? Classes.Localisation.GetResourceString("Success") : Classes.Localisation.GetResourceString("Failure");
            }
            return Classes.Localisation.GetResourceString("Failure");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s)
            {
                // Any text other than the exact localized "Success" maps back to 0.
                return s == Classes.Localisation.GetResourceString("Success") ? 1 : 0;
            }
            return 0;
        }
    }

    public class IntToYesNoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int i)
            {
                // As with the success converter, only 1 shows "Yes"; every other int and any
                // non-int value shows "No".
                return i == 1 ? Classes.Localisation.GetResourceString("Yes") : Classes.Localisation.GetResourceString("No");
            }
            return Classes.Localisation.GetResourceString("No");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string s)
            {
                return s == Classes.Localisation.GetResourceString("Yes") ? 1 : 0;
            }
            return 0;
        }
    }
}
