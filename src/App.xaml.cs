/*
 * Starts the Prism application. The constructor sets a WPF text box preference and the log folder,
 * and CreateShell resolves MainWindow from the container as the shell. OnStartup logs the launch,
 * then attaches a handler that writes unhandled dispatcher exceptions to the fatal log. OnExit
 * logs the exit, waits one second and stops the core event processing that MainWindow's
 * constructor started.
 */
using Masuit.Tools.Logging;
using MFWorkStation.Core;
using MFWorkStation.Core.ConstDefine;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Windows;
using System.Windows.Threading;

namespace MFWorkStation
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : PrismApplication
    {
        public App()
        {
            // This is set in the constructor so it applies before any TextBox exists; with false,
            // a TextBox keeps showing what the user typed even when a bound value converts to
            // different text.
            FrameworkCompatibilityPreferences.KeepTextBoxDisplaySynchronizedWithTextProperty = false;
            // Log files go into a Logs folder under the application's base directory.
            LogManager.LogDirectory = AppDomain.CurrentDomain.BaseDirectory + "/Logs";
            //订阅事件获得原始文本消息
            LogManager.Event += (loginfo) =>
            {
            };
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            LogManager.Info("用户运行程序");
            base.OnStartup(e);

            // This is registered only after base.OnStartup returns, so it covers exceptions raised
            // on the application's dispatcher from then on.
            Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(DispatcherUnhandledExceptionHandler);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            LogManager.Info("用户退出程序");
            System.Threading.Thread.Sleep(1000);
            AppCore.Instance.StopCoreEventProcess();
            base.OnExit(e);
        }

        private void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            //整个程序的异常捕捉在这里。
            try
            {
                // With no inner exception, the outer source, message and stack are logged;
                // otherwise the inner source, message and stack are logged together with the outer
                // message and stack.
                if (e.Exception.InnerException == null)
                {
                    LogManager.Fatal(new Exception(
                        "\r\n(1) 发生错误：" + Environment.NewLine +
                        "(2) 错误源：" + e.Exception.Source + Environment.NewLine +
                        "(3) 详细信息：" + e.Exception.Message + Environment.NewLine +
                        "(4) 堆栈信息：" + e.Exception.StackTrace));
                }
                else
                {
                    LogManager.Fatal(new Exception(
                        "\r\n(1) 发生错误：" + Environment.NewLine +
                        "(2) 错误源：" + e.Exception.InnerException.Source + Environment.NewLine +
                        "(3) 错误信息：" + e.Exception.Message + Environment.NewLine +
                        "(4) 详细信息：" + e.Exception.InnerException.Message + Environment.NewLine +
                        "(5) 报错区域：" + e.Exception.InnerException.StackTrace +
                        "(6) 堆栈信息：" + e.Exception.StackTrace));
                }
            }
            catch (Exception)
            {
                // This is reached only if building or writing the detailed entry throws; a fixed
                // message is logged instead.
                LogManager.Fatal(new Exception("程序发生致命错误将被终止，请联系软件开发商！"));
            }
        }
    }
}
