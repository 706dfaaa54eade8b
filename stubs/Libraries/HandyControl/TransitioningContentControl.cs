// 替身 (stand-in)：HandyControl 的 TransitioningContentControl，本机 NuGet 不提供。此处是不带切换动画的 ContentControl。
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]

namespace HandyControl.Controls
{
    /// <summary>
    /// Content changes appear at once, without HandyControl's transition animation.
    /// </summary>
    public class TransitioningContentControl : ContentControl
    {
    }
}
