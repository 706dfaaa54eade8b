// 替身 (stand-in)：MahApps.Metro.IconPacks 的 PackIconMaterial，本机 NuGet 不提供。只含本项目用到的成员与图标种类。
// 不绘制图形：缺少的图标只是空白占位。
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconMaterialKind
    {
        Alert,
        AlertCircle,
        CheckCircle,
        Close,
        NoteMultipleOutline
    }

    public class PackIconMaterial : Control
    {
        /// <summary>
        /// Plain property here, unlike MahApps' bindable dependency property.
        /// </summary>
        public PackIconMaterialKind Kind { get; set; }
    }
}
