/*
 * A function-type communication group that adds a function name and two fully qualified variables,
 * a trigger and a completion variable, to the group record. The base Write and Read call the four
 * overrides at fixed points. The name goes out as the type-specific parameters, before the group
 * address. The two variables go out as the type-specific attributes, after the address.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications;
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage
{
    public class FunctionGroup : CommunicationGroup
    {
        #region Attributes

        private string m_FunctionName;
        private FqNameAndOffset m_TriggerVariable;
        private FqNameAndOffset m_CompleteVariable;

        #endregion Attributes

        #region Properties

        public string FunctionName
        {
            get { return m_FunctionName; }
            set { m_FunctionName = value; }
        }

        public FqNameAndOffset TriggerVariable
        {
            get { return m_TriggerVariable; }
            set { m_TriggerVariable = value; }
        }

        public FqNameAndOffset CompleteVariable
        {
            get { return m_CompleteVariable; }
            set { m_CompleteVariable = value; }
        }

        #endregion Properties

        #region C'tor

        /// <summary>
        /// Used by CommunicationGroup.Read, which fills in the name and both variables from the
        /// stream afterwards. This constructor sets none of them.
        /// </summary>
        internal FunctionGroup(ClientDriverSectionBase driver)
          : base(driver)
        {
        }

        public FunctionGroup(ClientDriverSectionBase driver, FqNameAndOffset groupTrigger, FqNameAndOffset groupComplete) : base(driver)
        {
            m_TriggerVariable = groupTrigger;
            m_CompleteVariable = groupComplete;
        }

        #endregion C'tor

        #region Methods
        protected override GroupType GetGroupType()
        {
            return GroupType.Function;
        }

        protected override void WriteGroupTypeSpecificParameters(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
          // A null name is written as an empty terminated string, so null and empty names produce
          // the same bytes.
          if (String.IsNullOrEmpty(m_FunctionName))
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, String.Empty, false, bw);
          else
            GenericBitConverter.WriteTerminatedString(this.Image.Endianness, m_FunctionName, false, bw);
        }

        protected override void WriteGroupTypeSpecificAttributes(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
        {
            // Trigger is written before complete, and the read override below keeps that order.
            // Swapping the order on either side would exchange the two variables.
            m_TriggerVariable.Write(this.Image.Endianness, bw, uidMapper);
            m_CompleteVariable.Write(this.Image.Endianness, bw, uidMapper);
        }

        protected override void ReadGroupTypeSpecificParameters(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_FunctionName = GenericBitConverter.ReadTerminatedString(this.Image.Endianness, false, br);
        }

        protected override void ReadGroupTypeSpecificAttributes(BinaryReader br, ImagePartSimpleInfo partInfo)
        {
            m_TriggerVariable.Read(this.Image.Endianness, br);
            m_CompleteVariable.Read(this.Image.Endianness, br);
        }

        #endregion Methods
    }
}
