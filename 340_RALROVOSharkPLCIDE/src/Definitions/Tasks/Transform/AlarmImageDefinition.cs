/*
 * Holds one alarm point found by FindAlarmPoints: a reference to the variable model, an optional
 * field path below that variable, and VM image location data that may be filled in later.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Interface;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    public class AlarmImageDefinition
    {
        #region Properties

        private VariableModelReference m_VarModel;
        private IIdentifier m_FieldPath;
        public IIdentifier FieldPath => m_FieldPath;

        public VariableModelReference VarModel => m_VarModel;

        private VariableModelReference m_VariableWithFieldRef;

        /// <summary>
        /// With a field path, this builds a reference from the variable reference and the path's
        /// OptEscapedValue on first access and reuses it afterwards; without a field path, it
        /// returns the plain variable reference.
        /// </summary>
        public VariableModelReference VariableWithFieldPathRef
        {
            get
            {
                if (m_FieldPath != null)
                {
                    m_VariableWithFieldRef = m_VariableWithFieldRef ?? VariableModelReference.Create(m_VarModel, m_FieldPath.OptEscapedValue);
                    return m_VariableWithFieldRef;
                }

                return m_VarModel;
            }
        }

        private AlarmVmInfoDefinition m_VmInfo;

        /// <summary>
        /// Null until FindAlarmPoints fills it when asked for offsets and the section lookup
        /// succeeds.
        /// </summary>
        public AlarmVmInfoDefinition VmInfo
        {
            get { return m_VmInfo; }
            set { m_VmInfo = value; }
        }
        #endregion

        /// <summary>
        /// A null fieldPath marks the variable itself as the alarm point.
        /// </summary>
        public AlarmImageDefinition(VariableModel varModel, IIdentifier fieldPath, AlarmVmInfoDefinition vmInfo)
        {
            m_VarModel = VariableModelReference.Create(varModel, "");
            m_FieldPath = fieldPath;
            m_VmInfo = vmInfo;
        }
    }
}
