using System.Windows;

namespace soldaNix.Classes
{
    public static class Localisation
    {
        /// <summary>
        /// Reads a string from the application's resources (Resources/Strings.en.xaml, merged in
        /// App.xaml), where a DynamicResource finds it too. An unknown key gives the key.
        /// </summary>
        public static string GetResourceString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
