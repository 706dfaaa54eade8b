/*
 * Provides the shared base for the workstation's device widgets. It holds each widget's model and
 * size settings, and it uses the application-wide event aggregator so that only one widget stays
 * in the choosing state. It also supplies reusable input filters, hover handlers and a delete
 * handler. FocusMe publishes a choosing message with this widget's slave id, and every subscribed
 * widget clears its own Choosing flag in OnControlUpdateEvent when the id differs, then forwards
 * the message to OnControlUpdate. The model-taking constructor subscribes, and CleanupControlModel
 * must be called to clean up the model, unsubscribe and run the subclass hook
 * OnControlDeinitialized.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using MFWorkStation.Core;
using MFWorkStation.Core.Events;
using MFWorkStation.Models.ControlModels;

namespace MFWorkStation.Controls
{
    public class BaseControl : UserControl
    {
        /// <summary>
        /// Fixed lower bounds shared by all instances; the per-instance size fields below start at
        /// the same 980 by 280 and keep those values unless the constructor receives positive
        /// replacements.
        /// </summary>
        public static double LimitedMinControlWidth {
            get { return 980;  } 
        }
        public static double LimitedMinControlHeight {
            get { return 280; }    
        }

        private double _NormalControlWidth = 980;
        public double NormalControlWidth
        {
            get { return _NormalControlWidth; }
            set { _NormalControlWidth = value; }
        }

        private double _NormalControlHeight = 280;
        public double NormalControlHeight
        {
            get { return _NormalControlHeight; }
            set { _NormalControlHeight = value; }
        }

        private double _MinControlWidth = 980;
        public double MinControlWidth
        {
            get { return _MinControlWidth; }
            set { _MinControlWidth = value; }
        }

        private double _MinControlHeight = 280;
        public double MinControlHeight
        {
            get { return _MinControlHeight; }
            set { _MinControlHeight = value; }
        }

        private double _VerticalOffset;
        public double VerticalOffset { get { return _VerticalOffset; } }

        private WidgetControlModel _Model;
        public WidgetControlModel Model { get { return _Model; } }


        public Viewbox _WrapViewBox = new Viewbox();
        public Grid _WrapGrid = new Grid();

        /// <summary>
        /// Exists only for the XAML designer: at runtime it throws, so real widgets must use the
        /// model-taking constructor. Unlike that constructor, it never subscribes to the
        /// aggregator.
        /// </summary>
        public BaseControl()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                throw new InvalidOperationException("Design constructor only");
            }

            _Model = new WidgetControlModel();
            _NormalControlWidth = 980;
            _NormalControlHeight = 280;
            _MinControlWidth = 980;
            _MinControlHeight = 280;
        }

        public BaseControl(WidgetControlModel model, double normal_control_width,double normal_control_height,double min_control_width,double min_control_height)
        {
            _Model = model;

            // Zero or negative arguments keep the defaults, so 0 means use the default. For
            // example, (model, 0, 300, -1, 0) gives a normal size of 980 by 300 and a minimum of
            // 980 by 280.
            if (normal_control_width > 0)
            {
                NormalControlWidth = normal_control_width;
            }
            if(normal_control_height > 0)
            {
                NormalControlHeight = normal_control_height;
            }
            if (min_control_width > 0)
            {
                _MinControlWidth = min_control_width;
            }
            if(min_control_height > 0)
            {
                _MinControlHeight = min_control_height;
            }

            // Stays subscribed until CleanupControlModel unsubscribes; until then every control
            // update message published anywhere reaches this widget.
            AppCore.Instance.Aggregator.GetEvent<ControlUpdateMessageEvent>().Subscribe(OnControlUpdateEvent);
        }

        /// <summary>
        /// A choosing message from a different slave id clears this widget's Choosing flag, so only
        /// the most recently focused widget stays chosen. A message carrying this widget's own id
        /// leaves the flag set. Every message, choosing or not, is then handed to OnControlUpdate.
        /// </summary>
        private void OnControlUpdateEvent(ControlUpdateMessage obj)
        {
            if(obj.Code == (int)MFWorkStation.Core.ConstDefine.Consts.CONTROL_MESSAGE_CODE_E.CONTROL_MESSAGE_CODE_CHOOSING)
            {
                if ((obj.slaveid != _Model.Slaveid) && _Model != null && _Model.Choosing )
                {
                    _Model.Choosing = false;
                }
            }

            OnControlUpdate(obj);
        }

        /// <summary>
        /// Order of teardown: the model is cleaned up and the subscription removed before the
        /// subclass hook runs, so subclasses release their own subscriptions last.
        /// </summary>
        public void CleanupControlModel()
        {
            _Model.Cleanup();
           
            AppCore.Instance.Aggregator.GetEvent<ControlUpdateMessageEvent>().Unsubscribe(OnControlUpdateEvent);
            OnControlDeinitialized();
        }

        /// <summary>
        /// Empty hooks for subclasses: OnControlUpdate sees every update message, and
        /// OnControlDeinitialized runs at the end of CleanupControlModel.
        /// </summary>
        protected virtual void OnControlUpdate(ControlUpdateMessage obj) { }
        protected virtual void OnControlDeinitialized() { }

        /// <summary>
        /// Tests only the newly typed characters, not the whole text box content. A minus sign or a
        /// letter fails to parse as ushort and is rejected, while digits pass.
        /// </summary>
        public void UInt16_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            ushort value;
            e.Handled = !ushort.TryParse(e.Text, out value);
        }

        /// <summary>
        /// A lone decimal point is let through explicitly because uint parsing would reject it; any
        /// other input must parse as an unsigned 32-bit number.
        /// </summary>
        public void UInt32_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(e.Text == ".")
            {
                e.Handled = false;
                return;
            }

            uint value;
            e.Handled = !uint.TryParse(e.Text, out value);
        }

        /// <summary>
        /// The single '.' is accepted before parsing; any other typed text must parse as a double,
        /// otherwise it is blocked.
        /// </summary>
        public void Double_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(e.Text == ".")
            {
                e.Handled = false;
                return;
            }

            double value;
            e.Handled = !double.TryParse(e.Text, out value);
        }

        /// <summary>
        /// A double-click marks this widget as the chosen one through FocusMe.
        /// </summary>
        protected void OnMouseDBClick(object sender, MouseButtonEventArgs e)
        {
            FocusMe();
        }

        /// <summary>
        /// Expects the sender to be a Border; it is highlighted gold on enter and reset to
        /// transparent on leave.
        /// </summary>
        public void OnGridMouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Gold;
        }
        public void OnGridMouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Border).Background = Brushes.Transparent;
        }

        /// <summary>
        /// Removes nothing itself; it publishes a delete-endpoint request keyed by the model's
        /// slave id for whichever subscriber handles endpoint removal.
        /// </summary>
        public void OnDeleteDevice(object sender, RoutedEventArgs e)
        {
            AppCore.Instance.Aggregator.GetEvent<InnerMessageEvent>().Publish(new InnerMessage()
            {
                Code = (int)MFWorkStation.Core.ConstDefine.Consts.INNER_MESSAGE_CODE_E.INNER_MESSAGE_CODE_RMP_DELETE_ENDPOINT,
                Uid = Model.Slaveid
            }
            );
        }

        /// <summary>
        /// Places this control directly in a parent grid cell and records the offset. It returns
        /// the control so the call can feed straight into a Children.Add.
        /// </summary>
        public UserControl SetGridPosition(int row, int colum, double vertical_offset)
        {
            _VerticalOffset = vertical_offset;
            Grid.SetRow(this, row);
            Grid.SetColumn(this, colum);

            return this;
        }

        /// <summary>
        /// When the Viewbox already has a child, the cached Viewbox is returned unchanged, so the
        /// new row, column and offset are ignored; call WrapClearAll first to rebuild it.
        /// </summary>
        public Viewbox WrapViewBox(int row, int colum, double vertical_offset)
        {
            if (_WrapViewBox.Child != null)
                return _WrapViewBox;

            _VerticalOffset = vertical_offset;
            _WrapViewBox.Margin = new Thickness(5, 5, 5, 5);
            _WrapViewBox.Stretch = Stretch.Fill;
            Grid.SetRow(_WrapViewBox, row);
            Grid.SetColumn(_WrapViewBox, colum);

            // The control sits in the inner grid, and the Viewbox stretches that grid with Fill
            // inside a margin of 5 on each side.
            _WrapGrid.Children.Add(this);
            _WrapViewBox.Child = _WrapGrid;

            return _WrapViewBox;
        }

        public Viewbox GetViewBox()
        {
            return _WrapViewBox;
        }

        /// <summary>
        /// Detaches the control from the wrapper grid and empties the Viewbox, so the control can
        /// be given another parent and the next WrapViewBox call builds the wrapping again.
        /// </summary>
        public void WrapClearAll()
        {
            _WrapGrid.Children.Clear();
            _WrapViewBox.Child = null;
        }

        /// <summary>
        /// Publishes only when the widget was not already chosen, so repeated double-clicks send
        /// nothing more. The flag is set before publishing, so this widget's own handler sees a
        /// matching id and keeps it set.
        /// </summary>
        public void FocusMe()
        {
            if (!_Model.Choosing)
            {
                _Model.Choosing = true;

                AppCore.Instance.Aggregator.GetEvent<ControlUpdateMessageEvent>().Publish(
                    new ControlUpdateMessage()
                    {
                        Code = (int)MFWorkStation.Core.ConstDefine.Consts.CONTROL_MESSAGE_CODE_E.CONTROL_MESSAGE_CODE_CHOOSING,
                        slaveid = _Model.Slaveid,
                        Endpoint = _Model
                    }
                );
            }
        }

        /// <summary>
        /// Applies the normal size once XAML initialization completes; the minimum sizes are stored
        /// but not applied here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            Width = _NormalControlWidth;
            Height = _NormalControlHeight;
        }

    }
}
