/*
 * Translates between device text values and numeric codes in both directions. A static constructor
 * builds a forward dictionary from a fixed table, then inverts it into a reverse dictionary. Both
 * lookups fall back to a caller-supplied default and report whether the key was known.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
namespace RALROVO.SharkPLC.NetDriver.SollaRix;

internal static class Transformations
{
	private static readonly Dictionary<uint, string> m_IntToStringMapping;
	private static readonly Dictionary<string, uint> m_StringToIntMapping;


	/// <summary>
	/// Keys use the default ordinal comparer, so "Off" (10), "off" (36) and "OFF" (46) are
	/// distinct. The codes in the table are all different, so each string round-trips. A repeated
	/// code would keep only its last string.
	/// </summary>
	static Transformations()
	{
		m_StringToIntMapping = new Dictionary<string, uint>
		{
			{"", 0 },
			{"Off", 10 },
			{"low", 11 },
			{"high", 12 },
			{"ownprogram", 13 },
			{"eco", 14 },
			{"start", 20 },
			{"stop", 21 },
			{"INACTIVE", 25 },
			{"ACTIVE", 26 },
			{"auto", 30 },
			{"manual", 31 },
			{"on", 35 },
			{"off", 36 },
			{"automatic", 37 },
			{"forced", 38 },
			{"cooling", 39 },
			{"error", 40 },
			{"maintenance", 41 },
			{"ok", 42 },
			{"FIX_TEMP", 45 },
			{"OFF", 46 },
			{"TD_OFF", 47 },
			{"hc1", 51 },
			{"hc2", 52 },
			{"hc3", 53 },
			{"hc4", 54 },
			{"dhw1", 61 },
			{"dhw2", 62 },
			{"inprogress", 65 },
			{"completed", 66 },
			{"interrupted", 67 },
			{"false", 70 },
			{"true", 71 },
			{"No_Appliance", 75 },
			{"OilBoiler", 76 },
			{"GasBoiler", 77 },
			{"Heatpump", 78 },
			{"unknownBoiler", 79 },
			{"addIntegrator", 200 },
			{"alarm", 210  },
			{"Bosch", 220  },
			{"Boulter", 230  },
			{"British Gas", 240  },
			{"Buderus", 250  },
			{"CAN", 260  },
			{"compStart", 270  },
			{"Dakon", 280  },
			{"dhw", 290  },
			{"Elm", 300  },
			{"EMS1_0", 310  },
			{"EMS2_0", 320  },
			{"Geminox", 330  },
			{"hc1CoolStart", 340  },
			{"hc1CoolStop", 350  },
			{"hc1HeatStart", 360  },
			{"hc1HeatStop", 370  },
			{"hc2CoolStart", 380  },
			{"hc2CoolStop", 390  },
			{"hc2HeatStart", 400  },
			{"hc2HeatStop", 410  },
			{"hc3CoolStart", 420  },
			{"hc3CoolStop", 430  },
			{"hc3HeatStart", 440  },
			{"hc3HeatStop", 450  },
			{"hc4CoolStart", 460  },
			{"hc4CoolStop", 470  },
			{"hc4HeatStart", 480  },
			{"hc4HeatStop", 490  },
			{"hm1", 500  },
			{"hm2", 510  },
			{"hm3", 520  },
			{"hm4", 530  },
			{"hm5", 540  },
			{"ch", 550  },
			{"integrator", 560  },
			{"ZENDETOR", 570  },
			{"Junkers", 580  },
			{"Milton", 590  },
			{"mixer", 600  },
			{"Neckar", 610  },
			{"Nefit", 620  },
			{"No_Bus", 630  },
			{"NSC_ICOM_GATEWAY", 640  },
			{"Sieger", 650  },
			{"Tata", 660  },
			{"unknown", 670  },
			{"Vulcano", 680  },
			{"warm", 690  },
			{"Worcester", 700  },
			{"Zeus", 710  },
			{"iCom_Low_NSC_v1", 720  },
			{"A", 730  },
			{"B", 731  }
		};
		m_IntToStringMapping = new();
		foreach (KeyValuePair<string, uint> entry in m_StringToIntMapping)
			m_IntToStringMapping[entry.Value] = entry.Key;
	}


	/// <summary>
	/// Null text returns defaultValue with valueExists false. For example, "eco" gives 14 and true,
	/// while "Eco" gives defaultValue and false.
	/// </summary>
	public static uint GetValueFromString(string? text, uint defaultValue, out bool valueExists)
	{
		if (text != null)
		{
			valueExists = m_StringToIntMapping.TryGetValue(text, out uint value);
			return valueExists ? value : defaultValue;
		}
		valueExists = false;
		return defaultValue;
	}

	/// <summary>
	/// GetStringFromValue(12, ...) gives "high". An unknown code returns defaultString with
	/// valueExists false.
	/// </summary>
	public static string GetStringFromValue(uint value, string defaultString, out bool valueExists)
	{
		valueExists = m_IntToStringMapping.TryGetValue(value, out string? stringValue);
		return valueExists
			? stringValue!
			: defaultString;
	}
}
