/*
 * Keeps one widget per device endpoint, keyed by slave id, built from the endpoint models that
 * AppCore.Instance supplies, and exposes the set to bindings. ReloadAllControls rebuilds the whole
 * set, while the other methods add, rebuild, remove or re-key single entries. The dictionary does
 * not notify by itself, so each change ends by raising a change notification for "AllControls".
 */
using MFWorkStation.Controls;
using MFWorkStation.Core;
using MFWorkStation.Core.ConstDefine;
using MFWorkStation.Models.ControlModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MFWorkStation.Models.ViewModels
{
    /// <summary>
    /// DevicesPage ViewModel
    /// </summary>
    public class DevicesPageModel : BaseViewModel
    {
        /// <summary>
        /// 所有控件
        /// key -> Slave id
        /// </summary>
        private Dictionary<string, BaseControl> _AllControls = new Dictionary<string, BaseControl>();
        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers see every later insert,
        /// remove and re-key.
        /// </summary>
        public Dictionary<string, BaseControl> AllControls => _AllControls;

        /// <summary>
        /// 自动更新数据
        /// </summary>
        public bool AutoUpdate
        {
            // Nothing is stored here: the flag lives in AppCore.Instance.AutoUpdateData and the
            // getter reads it back from there.
            set
            {
                AppCore.Instance.AutoUpdateData = value;
                RaisePropertyChanged("AutoUpdate");
            }
            get => AppCore.Instance.AutoUpdateData;
        }

        public DevicesPageModel()
        {
            ReloadAllControls();
        }

        /// <summary>
        /// 重载所有控件
        /// </summary>
        public void ReloadAllControls()
        {
            WidgetControlModel[] controlModels = AppCore.Instance.Endpoints();
            // An empty endpoint list leaves the current widgets in place and raises no
            // notification.
            if (controlModels.Count() == 0)
            {
                return;
            }
            _AllControls.Clear();
            for (int i = 0; i < controlModels.Count(); ++i)
            {
                var item = controlModels[i];
                if (item != null)
                {
                    // Null endpoint entries are skipped; Dictionary.Add throws if two endpoints
                    // share a Slaveid.
                    _AllControls.Add(item.Slaveid,
                        new FControlWidget(item, 980f, 280f));
                }
            }
            RaisePropertyChanged("AllControls");
        }

        /// <summary>
        /// 插入控件
        /// 因为一些缘故，不要使用push
        /// </summary>
        /// <param name="slaveid"></param>
        public void InsertControl(string slaveid)
        {
            var model = AppCore.Instance.getEndpoint(slaveid);
            // An unknown slave id adds nothing, but the notification below is still raised.
            if (model != null)
            {
                _AllControls.Add(model.Slaveid, new FControlWidget(model, 980f, 280f));
            }
            RaisePropertyChanged("AllControls");
        }

        /// <summary>
        /// 更新控件
        /// </summary>
        /// <param name="did"></param>
        public void UpdateControl(string did)
        {
            //找到根据Did找到对应的控件
            var model = AppCore.Instance.getEndpoint(did);

            // Both the existing widget and a current endpoint model must exist, otherwise nothing
            // changes.
            if (!_AllControls.ContainsKey(did) || model == null)
            {
                return;
            }

            // The old widget is cleaned up and removed before InsertControl builds a fresh one
            // from the current model, so Add does not meet a duplicate key.
            _AllControls[did].CleanupControlModel();
            _AllControls.Remove(did);

            InsertControl(did);
        }

        /// <summary>
        /// 移除控件
        /// </summary>
        /// <param name="did"></param>
        public void DeleteControl(string did)
        {
            if (!_AllControls.ContainsKey(did))
            {
                return;
            }

            _AllControls[did].CleanupControlModel();
            _AllControls.Remove(did);
            RaisePropertyChanged("AllControls");
        }

        /// <summary>
        /// 替换控件
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="rep_uid"></param>
        public void ReplaceControl(string uid, string rep_uid)
        {
            if (!_AllControls.ContainsKey(uid))
            {
                return;
            }
            // Moves the same widget instance to the new key without cleaning it up or rebuilding
            // it from a model.
            BaseControl tmp = _AllControls[uid];
            _AllControls.Remove(uid);
            _AllControls.Add(rep_uid, tmp);
            RaisePropertyChanged("AllControls");
        }
    }
}
