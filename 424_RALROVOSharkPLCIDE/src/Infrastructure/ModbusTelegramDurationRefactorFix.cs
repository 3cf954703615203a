/*
 * Renames Modbus-specific telegram-duration elements in communication protocol blocks to their
 * generic names. Each method finds every element whose local name starts with
 * "CommunicationProtocol". It then sorts that element's direct children into four slots by name
 * prefix: plain and commissioning duration, each in a Modbus and a generic form. A block needs
 * fixing when it has a Modbus element but no matching generic one. The fix puts a renamed copy in
 * the Modbus element's place. The two methods share no state, so FixIssue repeats the scan rather
 * than depending on DetectIssue.
 */
using System;
using System.Linq;

using System.Xml.Linq;

namespace RALROVO.SharkPLC.IDE.Infrastructure
{
  public class ModbusTelegramDurationRefactorFix : SolutionValidatorTask
  {
    /// <summary>
    /// Every name is matched with StartsWith, so a child such as "ModbusMaxTelegramDurationX" also
    /// fills a slot, and ReplaceName carries the "X" over to the new name.
    /// </summary>
    private const string CommunicationProtocol = "CommunicationProtocol";
    private const string ModbusTelegramDuration = "ModbusMaxTelegramDuration";
    private const string GenericTelegramDuration = "MaxTelegramDuration";
    private const string ModbusCommisioningTelegramDuration = "ModbusMaxTelegramDurationCommissioning";
    private const string GenericCommisioningTelegramDuration = "MaxTelegramDurationCommissioning";
    private ModbusTelegramDurationRefactorFix() { }

    public static SolutionValidatorTask Create()
    {
      return new ModbusTelegramDurationRefactorFix();
    }
    public override void DetectIssue(XDocument solutionDocument, string fileName)
    {
      this.IssueDetected = false;
      this.Message = null;

      // For each communication protocol block
      var networConnectionBlocks = from d in solutionDocument.Descendants()
              where d.Name.LocalName.StartsWith(CommunicationProtocol)
              select d;

      foreach (var block in networConnectionBlocks)
      {
        // Later children overwrite earlier ones, so when several children share a prefix, the last
        // one fills the slot.
        XElement modbusDurationElement = null, genericDurationElement = null,
          modbusComissioningDurationElement = null, genericComissioningDurationElement = null;
        foreach (var element in block.Elements())
        {
          if(element.Name.LocalName.StartsWith(ModbusTelegramDuration)
            && !element.Name.LocalName.StartsWith(ModbusCommisioningTelegramDuration))
            modbusDurationElement = element;
          else if(element.Name.LocalName.StartsWith(GenericTelegramDuration))
            genericDurationElement = element;

          // A separate if, because "ModbusMaxTelegramDurationCommissioning" also starts with
          // "ModbusMaxTelegramDuration"; the test above excludes it from the plain Modbus slot.
          if(element.Name.LocalName.StartsWith(ModbusCommisioningTelegramDuration))
            modbusComissioningDurationElement = element;
          else if(element.Name.LocalName.StartsWith(GenericCommisioningTelegramDuration))
            genericComissioningDurationElement = element;
        }

        // Example: a block whose children are "ModbusMaxTelegramDuration" and
        // "ModbusMaxTelegramDurationCommissioning", with no generic element, triggers the first
        // test. The scan returns at the first block that qualifies, without looking at the rest.
        if((modbusDurationElement != null && genericDurationElement == null) 
          || (modbusComissioningDurationElement != null && genericComissioningDurationElement == null))
        {          
          IssueDetected = true;
          Message = RALROVO.Core.Gettext.GT._("Modbus communication parameters have to be updated");
          return;
        }
      }
      // This is reached only when no block has an unmatched Modbus element.
      IssueDetected = false;
    }

    public override void FixIssue(XDocument solutionDocument, string fileName)
    {
      // For each communication protocol block
      var networConnectionBlocks = from d in solutionDocument.Descendants()
              where d.Name.LocalName.StartsWith(CommunicationProtocol)
              select d;

      // Unlike detection, every qualifying block is repaired, and the two duration kinds are
      // handled independently within each block.
      foreach (var block in networConnectionBlocks)
      {
        XElement modbusDurationElement = null, genericDurationElement = null,
          modbusComissioningDurationElement = null, genericComissioningDurationElement = null;
        foreach (var element in block.Elements())
        {
          if (element.Name.LocalName.StartsWith(ModbusTelegramDuration)
            && !element.Name.LocalName.StartsWith(ModbusCommisioningTelegramDuration))
            modbusDurationElement = element;
          else if (element.Name.LocalName.StartsWith(GenericTelegramDuration))
            genericDurationElement = element;

          if (element.Name.LocalName.StartsWith(ModbusCommisioningTelegramDuration))
            modbusComissioningDurationElement = element;
          else if (element.Name.LocalName.StartsWith(GenericCommisioningTelegramDuration))
            genericComissioningDurationElement = element;
        }

        if (modbusDurationElement != null && genericDurationElement == null)
        {
          // The copy constructor keeps the attributes, child nodes and value. ReplaceWith then
          // puts the renamed copy at the Modbus element's position, so the order of children stays
          // the same.
          genericDurationElement = new XElement(modbusDurationElement);
          genericDurationElement.Name = ReplaceName(modbusDurationElement, ModbusTelegramDuration, GenericTelegramDuration);
          modbusDurationElement.ReplaceWith(genericDurationElement);
        }
        if (modbusComissioningDurationElement != null && genericComissioningDurationElement == null)
        {
          genericComissioningDurationElement = new XElement(modbusComissioningDurationElement);
          genericComissioningDurationElement.Name = ReplaceName(modbusComissioningDurationElement, ModbusCommisioningTelegramDuration, GenericCommisioningTelegramDuration);
          modbusComissioningDurationElement.ReplaceWith(genericComissioningDurationElement);
        }
      }
    }

    /// <summary>
    /// Precondition: the element's local name starts with originalName, because the remainder is
    /// taken by cutting off that many characters.
    /// </summary>
    private XName ReplaceName(XElement originalElement, string originalName, string newName)
    {
      // Example: "ModbusMaxTelegramDurationCommissioning" with the commissioning prefix leaves an
      // empty suffix, which gives "MaxTelegramDurationCommissioning".
      var differentNamePart = originalElement.Name.LocalName.Substring(originalName.Length);
      // Adding a string to an XNamespace yields an XName, so the element stays in its original
      // namespace.
      return originalElement.Name.Namespace + newName + differentNamePart;
    }
  }
}
