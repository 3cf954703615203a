using RALROVO.SharkPLC.IDE.Definitions.Hw.Base;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows.Controls;

namespace RALROVO.SharkPLC.IDE.Definitions.Hmi.Base
{
    /// <summary>
    /// Use this attribute to provide a way to switch from one HMI gadget to the another one. Put it on a property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    [MetadataAttribute]
    public class HmiGadgetTypeSwitchExportAttribute : Attribute
    {
        /// <summary>
        /// Identifies the target by its CLR type, leaving TypeIds null.
        /// </summary>
        public HmiGadgetTypeSwitchExportAttribute(Type targetType, bool twoWay = true)
        {
            if (targetType == null)
            {
                throw new ArgumentNullException(nameof(targetType));
            }

            GadgetTypes = targetType;
            TwoWay = twoWay;
        }

        /// <summary>
        /// Identifies the target by type id string, leaving GadgetTypes null; exactly one of the
        /// two is ever set.
        /// </summary>
        public HmiGadgetTypeSwitchExportAttribute(string typeId, bool twoWay = true)
        {
            if (typeId == null)
            {
                throw new ArgumentNullException(nameof(typeId));
            }

            TypeIds = typeId;
            TwoWay = twoWay;
        }

        /// <summary>
        /// Target HMI gadget to switch to
        /// </summary>
        public Type GadgetTypes { get; private set; }
        
        /// <summary>
        /// Target HMI gadget to switch to
        /// </summary>
        public string TypeIds { get; private set; }

        /// <summary>
        /// If true, switch is possible in both directions. Otherwise, you can switch from this to other type only.
        /// </summary>
        public bool TwoWay { get; private set; }
    }
}
