// 替身 (stand-in)：Prism.Wpf / Prism.Unity.Wpf 的 PrismApplication 与 Prism.Ioc，本机 NuGet 不提供。
// 只含本项目调用的成员；容器交给 NuGet 上的 Unity 包 (5.11.10)。
using System.Windows;
using System.Windows.Markup;
using Prism.Events;
using Prism.Ioc;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Unity")]

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
        T Resolve<T>();
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private class UnityContainerExtension : IContainerRegistry, IContainerProvider
        {
            public readonly IUnityContainer Instance = new UnityContainer();

            public T Resolve<T>()
            {
                return Instance.Resolve<T>();
            }
        }

        public IContainerProvider Container { get; private set; }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        /// <summary>
        /// 建立容器（注册唯一的 IEventAggregator），再创建并显示主窗口
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            UnityContainerExtension container = new UnityContainerExtension();
            // Only IEventAggregator is registered before RegisterTypes; Prism's own
            // PrismApplication also registers its other required services, such as the region
            // manager and module catalog.
            container.Instance.RegisterInstance<IEventAggregator>(new EventAggregator());
            RegisterTypes(container);
            Container = container;
            MainWindow = CreateShell();
            MainWindow.Show();
        }
    }
}
