/*
 * Turns an integer recipe ID into its display name for WPF bindings by searching the recipe
 * collection held since construction, with localised fallbacks. Conversion runs one way only.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using soldaNix.Classes;

namespace soldaNix.Models
{
    public class LibraryRecipeNameConverter : IValueConverter
    {
        private ObservableCollection<LibraryRecipes> _recipes;

        public LibraryRecipeNameConverter()
        {
            // The collection reference is read once here, so if the static property is reassigned
            // later, this converter keeps searching the old collection.
            _recipes = Collections.OCLibraryRecipes;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a boxed int, such as null or a long, goes straight to the
            // InvalidID text.
            if (value is int recipeId)
            {
                if (_recipes != null)
                {
                    var recipe = _recipes.FirstOrDefault(r => r.LibraryRecipeID == recipeId);

                    // For example, ID 5 with no matching recipe yields the localised Unknown text.
                    return recipe?.LibraryRecipeName ?? Localisation.GetResourceString("Unknown");
                }
            }
            return Localisation.GetResourceString("InvalidID");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
