/*
 * A stand-alone message box window that does not derive from BaseDialog. It shows a title, a text,
 * an icon chosen by severity, and YES/NO buttons that can each be shown or hidden. Each property
 * setter writes straight into a named XAML element, so values can only be set once
 * InitializeComponent has run. A dialog opened with ShowDialog returns true for YES, and false for
 * NO or the close element.
 */
using MahApps.Metro.IconPacks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MFWorkStation.Dialogs
{
    /// <summary>
    /// CustomMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public enum DIALOG_ICON : int
        {
            PROMPT = 0, WANING = 1, ERROR = 2, SUCCESS = 3
        }
        private string _title;
        private string _content;
        private DIALOG_ICON _icon;
        /// <summary>
        /// InitializeComponent must run first, because the setters that follow write to title,
        /// ContentString, ContentIcon, YES and NO.
        /// </summary>
        public CustomMessageBox(string title, string content, DIALOG_ICON icon, bool yes, bool no)
        {
            InitializeComponent();
            this.MessageBoxTitle = title;
            this.MessageBoxContent = content;
            this.MessageBoxIcon = icon;
            this.ShowYES = yes;
            this.ShowNO = no;
        }

        /// <summary>
        /// ok: 只显示YES的提示框；否则显示YES/NO供确认
        /// </summary>
        public CustomMessageBox(string title, string content, DIALOG_ICON icon, bool ok = false) : this(title, content, icon, true, !ok)
        {
        }

        /// <summary>
        /// Closes the box with a false result, so it reads the same as pressing NO.
        /// </summary>
        private void OnCloseMessageBox(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
        private void OnGridMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Red;
        }

        /// <summary>
        /// Puts back the theme brush that was replaced by the red hover colour in OnGridMouseEnter.
        /// </summary>
        private void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Application.Current.Resources["AppCustomMessageboxBackgroundPrimary"] as Brush;
        }

        private void OnWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // ButtonState is the state of whichever button raised the event, not only the left
            // button as in BaseDialog.
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// The getter returns the cached field rather than reading the TextBlock back.
        /// </summary>
        public string MessageBoxTitle
        {
            get { return this._title; }
            set
            {
                this._title = value;
                this.title.Text = value;
            }
        }

        public string MessageBoxContent
        {
            get { return this._content; }
            set
            {
                this._content = value;
                this.ContentString.Text = value;
            }
        }

        public DIALOG_ICON MessageBoxIcon
        {
            get
            {
                return this._icon;
            }
            set
            {
                this._icon = value;
                // Chooses the icon kind and colour. For example, ERROR gives a red Alert icon. The
                // default case handles integers cast to DIALOG_ICON outside 0 to 3; for example,
                // (DIALOG_ICON)7 shows a black note icon.
                switch (value)
                {
                    case DIALOG_ICON.PROMPT:
                        this.ContentIcon.Kind = PackIconMaterialKind.NoteMultipleOutline;
                        this.ContentIcon.Foreground = Application.Current.Resources["Brush_PrimaryTextBlack"] as Brush;
                        break;
                    case DIALOG_ICON.WANING:
                        this.ContentIcon.Kind = PackIconMaterialKind.AlertCircle;
                        this.ContentIcon.Foreground = Brushes.Yellow;
                        break;
                    case DIALOG_ICON.ERROR:
                        this.ContentIcon.Kind = PackIconMaterialKind.Alert;
                        this.ContentIcon.Foreground = Brushes.Red;
                        break;
                    case DIALOG_ICON.SUCCESS:
                        this.ContentIcon.Kind = PackIconMaterialKind.CheckCircle;
                        this.ContentIcon.Foreground = Brushes.DarkGreen;
                        break;
                    default:
                        this.ContentIcon.Kind = PackIconMaterialKind.NoteMultipleOutline;
                        this.ContentIcon.Foreground = Brushes.Black;
                        break;
                }

            }
        }

        /// <summary>
        /// This property can only be written. Hidden still reserves layout space, so the remaining
        /// button does not move when the other one is hidden.
        /// </summary>
        public bool ShowYES
        {
            set
            {
                if (value)
                {
                    this.YES.Visibility = Visibility.Visible;
                }
                else
                {
                    this.YES.Visibility = Visibility.Hidden;
                }
            }
        }
        public bool ShowNO
        {
            set
            {
                if (value)
                {
                    this.NO.Visibility = Visibility.Visible;
                }
                else
                {
                    this.NO.Visibility = Visibility.Hidden;
                }
            }
        }

        private void NO_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Setting DialogResult on the modal box closes it, and ShowDialog then returns true.
        /// </summary>
        private void YES_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
