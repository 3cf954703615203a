/*
 * Turns numeric serial port numbers from the client into operating-system port names, using range
 * nodes supplied by the client. The server resets and refills the node list before each image
 * start. TryGetSerialPortName scans the nodes in insertion order and uses the first one whose
 * inclusive range contains the number. That node's printf-style name format loses the Windows
 * device prefix when running on Windows, becomes a .NET composite format, and is filled with the
 * port number minus the node offset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

using RALROVO.SharkPLC.NetDriver.Shared;

using Microsoft.Extensions.Logging;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
  public class SerialPortMapImplementation : ISerialPortMap
  {
    private List<SerialPortMapNode> m_Nodes;
    private ILogger m_Logger;

    private const string Windows_PortPrefix = @"\\.\";

    public SerialPortMapImplementation(ILoggerFactory loggerFactory)
    {
      m_Logger = loggerFactory?.CreateLogger<SerialPortMapImplementation>();
      m_Nodes = new List<SerialPortMapNode>();
    }

    public void ResetClientNodes() => m_Nodes.Clear();

    public void AddClientNode(SerialPortMapNode node) => m_Nodes.Add(node);

    public bool TryGetSerialPortName(uint portNumber, out string portName)
    {
      portName = null;

      foreach (var node in m_Nodes)
      {
        // Both bounds are inclusive. When ranges overlap, the node added earlier wins.
        if (node.RangeLow <= portNumber && node.RangeHigh >= portNumber)
        {
          portName = FixNameFormat(node.NameFormat);
          // Example: format "/dev/ttyS%d", range 1..8, offset 1 and port 3 give "/dev/ttyS{0}"
          // formatted with 2, which is "/dev/ttyS2".
          portName = string.Format(CSharpFormat(portName), portNumber - node.Offset);
          m_Logger?.LogInformation($"Matched {portNumber} to {portName}");
          return true;
        }
      }

      m_Logger?.LogInformation($"Failed to match {portNumber}");
      return false;
    }

    /// <summary>
    /// On Windows, "\\.\COM%d" becomes "COM%d". On other platforms the format is returned
    /// unchanged.
    /// </summary>
    private static string FixNameFormat(string nameFormat)
    {
      if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
      {
        if (nameFormat.StartsWith(Windows_PortPrefix))
          nameFormat = nameFormat.Substring(Windows_PortPrefix.Length);
      }

      return nameFormat;
    }

    /// <summary>
    /// Convert printf specifier formatting into .NET C# specifier formatting
    /// </summary>
    private static string CSharpFormat(string printfFormat)
    {
      // printf format placeholder regular expression
      // %[argument_specifier$][flags][width][.precision][length_modifier][conversion_specifier]
      const string re_flag = @"[\-\+0\ \#]";
      const string re_width = @"(?:\d+|\*)";
      const string re_precision = @"(?:\.\*|\.\d+)";
      const string re_length_modifier = @"(?:[hLIw]|l{1,2}|I32|I64)";
      const string re_conversion_specifier = @"(?:[cCdiouxXeEfgGaAnpsSZ])";

      // Because of the lookbehind and the run of %% pairs, an escaped percent sign such as the one
      // in "%%d" is not counted as a placeholder.
      var re_placeholder = new Regex($"(?<!%)(?:%%)*%({re_flag})?({re_width})?({re_precision})?({re_length_modifier})?({re_conversion_specifier})");

      var newFormat = new StringBuilder();
      int idxCSharpPlaceholder = 0;
      int placeholderEndIndex = 0;

      // Parse printf format into parts
      for (var match = re_placeholder.Match(printfFormat); match.Success; match = match.NextMatch())
      {
        // direct copy anything between end of prev placeholder and start of current one
        if (placeholderEndIndex < match.Index)
          newFormat.Append(printfFormat.Substring(placeholderEndIndex, match.Index - placeholderEndIndex));
        // Every matched placeholder becomes {n}, numbered from 0, and its flags, width and
        // precision are dropped. For example, "COM%02d" becomes "COM{0}".
        placeholderEndIndex = match.Index + match.Value.Length;

        // Convert to C# format
        newFormat.Append("{"+ idxCSharpPlaceholder++ + "}");
      }

      // copy remainder of input unnoticed
      if (placeholderEndIndex < printfFormat.Length)
        newFormat.Append(printfFormat.Substring(placeholderEndIndex, printfFormat.Length - placeholderEndIndex));

      // Text outside placeholders is copied unchanged. A format with no placeholders is returned
      // as it is.
      return newFormat.ToString();
    }
  }
}
