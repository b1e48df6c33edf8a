using System.Windows;
using System.Windows.Media;

namespace soldaNix.Classes
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The first descendant of type T in the visual tree, depth first, or null.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var result = child as T ?? child.GetChildOfType<T>();
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
