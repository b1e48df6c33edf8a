/*
 * Builds WPF menu items and FontAwesome icons for menus. Each menu item gets its header, its
 * enabled state, an optional command parameter, an icon and the caller's Click handler. The icon
 * comes either from an image path loaded as a bitmap or from a FontAwesome kind name parsed from a
 * string. All icons are 16 by 16.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System;
using MahApps.Metro.IconPacks;

namespace soldaNix.Models
{
    internal static class ViewHelpers
    {
        public static ObservableCollection<LibraryRecipes> libraryRecipes { get; set; }
        public static MenuItem CreateMenuItem(string header, RoutedEventHandler handler, string imagePath = null, object commandParameter = null, bool isEnabled = true)
        {
            var menuItem = new MenuItem
            {
                Header = header,
                IsEnabled = isEnabled
            };

            // A null parameter is skipped, so the item keeps the CommandParameter default.
            if (commandParameter != null)
            {
                menuItem.CommandParameter = commandParameter;
            }

            // A null or empty path gives an item without an icon.
            if (!string.IsNullOrEmpty(imagePath))
            {
                // RelativeOrAbsolute accepts both relative resource paths and absolute URIs.
                menuItem.Icon = new Image
                {
                    Source = new BitmapImage(new Uri(imagePath, UriKind.RelativeOrAbsolute)),
                    Width = 16,
                    Height = 16
                };
            }

            // Every call builds a new item, so the handler is attached once per item.
            menuItem.Click += handler;
            return menuItem;
        }

        public static MenuItem CreateMenuItemFA(string header, RoutedEventHandler handler, string icoKind, object commandParameter = null, bool isEnabled = true)
        {
            var menuItem = new MenuItem
            {
                Header = header,
                IsEnabled = isEnabled
            };

            if (commandParameter != null)
            {
                menuItem.CommandParameter = commandParameter;
            }

            // Enum.Parse is case-sensitive here. It throws when icoKind is null or names no
            // PackIconFontAwesomeKind member. Unlike the image path in CreateMenuItem, this icon
            // is not optional.
            menuItem.Icon = new PackIconFontAwesome
            {
                Kind = (PackIconFontAwesomeKind)Enum.Parse(typeof(PackIconFontAwesomeKind), icoKind),
                Width = 16,
                Height = 16
            };

            menuItem.Click += handler;
            return menuItem;
        }

        /// <summary>
        /// Parses icoKind under the same rule as CreateMenuItemFA and gives a 16 by 16 icon, the same
        /// size as the menu icons.
        /// </summary>
        internal static object CreateFAIcon(string icoKind)
        {
            return new PackIconFontAwesome
            {
                Kind = (PackIconFontAwesomeKind)Enum.Parse(typeof(PackIconFontAwesomeKind), icoKind),
                Width = 16,
                Height = 16
            };
        }
    }
}
