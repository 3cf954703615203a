/*
 * Binds the generic set-value action to Double, so SetValue converts input to double and the value
 * attribute is written as a double under "lRealSetValueAction".
 */
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SharkPLC.IDE.HmiData
{
    [SerializationGuid("932CC088-F006-4DB0-B36A-004D1E938137")]
    public class LRealSetValueAction : SetValueAction<Double>
    {
        public const string XML_ELEMENT_lRealSetValueAction = "lRealSetValueAction";

        #region IRalrovoSerializable Members

        public override string DefaultName => XML_ELEMENT_lRealSetValueAction;

        #endregion IRalrovoSerializable Members
    }
}
