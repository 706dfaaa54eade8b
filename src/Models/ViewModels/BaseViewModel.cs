using Prism.Mvvm;

namespace MFWorkStation.Models.ViewModels
{
    /// <summary>
    /// ViewModel 基类
    /// </summary>
    public class BaseViewModel : BindableBase
    {
    }
}
