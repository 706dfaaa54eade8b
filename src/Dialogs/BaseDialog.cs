/*
 * A WPF window base class that stores a title string and an integer mode given to its constructor.
 * It sends the window's close through the overridable OnCleanup hook. It also provides public
 * event handlers for closing, hover colouring of a Border, dragging the window and setting yes/no
 * results.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MFWorkStation.Dialogs
{
    public class BaseDialog : Window
    {
        private string _DialogTitle = null;

        public string DialogTitle
        {
            get { return _DialogTitle; }
            set { _DialogTitle = value; }
        }

        private int _Mode;

        public int DialogMode
        {
            get { return _Mode; }
            set { _Mode = value; }
        }

        public BaseDialog(string title = "", int mode = 0)
        {
            this.DialogTitle = title;
            this.DialogMode = mode;
        }

        /// <summary>
        /// OnCleanup runs before base.OnClosed, so a subclass releases its resources before the
        /// Closed event is raised.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            OnCleanup();
            base.OnClosed(e);
        }

        public virtual void OnCleanup()
        {

        }

        /// <summary>
        /// Use this only for dialogs opened with ShowDialog, because WPF throws
        /// InvalidOperationException when DialogResult is set on a window that was not shown
        /// modally.
        /// </summary>
        public void OnCloseModalDialog(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        public void OnCloseNoneModalDialog(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The sender must be a Border; for any other sender the cast yields null and the
        /// assignment throws.
        /// </summary>
        public void OnGridMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Red;
        }

        public void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Application.Current.Resources["Brush_DialogBG_Dark"] as Brush;
        }

        /// <summary>
        /// DragMove is called only while the left button is down, because WPF throws if it is
        /// called otherwise.
        /// </summary>
        public void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        public virtual void NO_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// On a modal dialog, setting DialogResult closes the window, and that value becomes the
        /// return of ShowDialog.
        /// </summary>
        public virtual void YES_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
