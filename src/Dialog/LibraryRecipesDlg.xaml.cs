/*
 * Shows the shared library recipe collection and opens RecipeDialog modally to add or edit a
 * recipe. Adding to the device puts a copy on the device recipe list through
 * Collections.AddDeviceRecipe and records it as a pending DeviceRecipe change.
 * DeviceChangesSummary lists those changes, and nothing reaches the device until the next upload.
 */
using System.Windows;
using soldaNix.Classes;
using soldaNix.Models;

namespace soldaNix.Dialog
{
    /// <summary>
    /// The library's recipes: add and edit them through RecipeDialog, and put one on the device's
    /// recipe list as a pending device change.
    /// </summary>
    public partial class LibraryRecipesDlg : Window
    {
        public LibraryRecipesDlg()
        {
            InitializeComponent();
            libraryRecipeListView.ItemsSource = Collections.OCLibraryRecipes;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            new RecipeDialog { Owner = this }.ShowDialog();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Edit and Add to device do nothing.
            if (libraryRecipeListView.SelectedItem is LibraryRecipes recipe)
                new RecipeDialog(recipe.LibraryRecipeID) { Owner = this }.ShowDialog();
        }

        private void BtnAddToDevice_Click(object sender, RoutedEventArgs e)
        {
            if (libraryRecipeListView.SelectedItem is LibraryRecipes recipe)
            {
                DeviceRecipes deviceRecipe = Collections.AddDeviceRecipe(recipe);
                // The change is recorded under the device recipe's name, as returned by
                // AddDeviceRecipe.
                DeviceChanges.Instance.AddDeviceChange((int)Globals.DeviceDataUploadTypes.DeviceRecipe, deviceRecipe.DeviceRecipeName);
            }
        }
    }
}
