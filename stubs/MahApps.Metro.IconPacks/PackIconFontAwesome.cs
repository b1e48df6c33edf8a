// Stand-in for MahApps.Metro.IconPacks, which the package registry does not serve: the control
// and the icon names the program uses, under the same XAML namespace. It draws nothing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconFontAwesomeKind
    {
        None,
        DownloadSolid,
        PencilAltSolid,
        ArchiveSolid,
        TrashRestoreSolid,
        UserCheckSolid,
        UserSlashSolid
    }

    public class PackIconFontAwesome : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconFontAwesomeKind), typeof(PackIconFontAwesome));

        public PackIconFontAwesomeKind Kind
        {
            get => (PackIconFontAwesomeKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }
}
