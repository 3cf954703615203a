/*
 * Property view for an Id string whose editor action gives every selected reaction, channel or
 * binding a newly generated GUID string.
 */
using System;
using System.Collections.Generic;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;

namespace RALROVO.AlarmServer.Messaging.DataModel.SpecialViews
{
    public class IdPropertyView : SinglePropertyView<String>
    {
        public IdPropertyView(string propname, IEnumerable<object> targets)
            : base(propname, targets)
        {

        }

        public override bool OnCanInvokeEditor()
        {
            return true;
        }
        public override void OnInvokeEditor()
        {
            // Targets of any other type are left unchanged; each matching target calls NewGuid
            // separately, so several selected objects receive different ids rather than one shared
            // value.
            foreach (object trgt in TargetObjects)
            {
                var rm = trgt as ReactionModel;
                var cm = trgt as ChannelBaseModel;
                var bm = trgt as BindingModel;
                if (rm != null)
                {
                    rm.Id = Guid.NewGuid().ToString();
                }
                else if (cm != null)
                {
                    cm.Id = Guid.NewGuid().ToString();
                }
                else if (bm != null)
                {
                    bm.Id = Guid.NewGuid().ToString();
                }
            }
        }
    }
}
