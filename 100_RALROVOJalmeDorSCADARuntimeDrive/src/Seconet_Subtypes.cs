using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Seconet
{
	/// <summary>Enumeration ZoneSubtype - Type of zone.</summary>
	public enum ZoneSubtype
	{
		/// <summary>General - Devices are not distinguished</summary>
		General=0,
		/// <summary>AutomaticDetector - Zone containing automatic fire detectors</summary>
		AutomaticDetector=1,
		/// <summary>ManualDetector - Zone containing manual fire detectors</summary>
		ManualDetector=2,
		/// <summary>SprinklerZone - Sprinkler zone</summary>
		SprinklerZone=3,
		/// <summary>CO2ExtinguishArea - CO2 extinguishing area (appropriate for buildings)</summary>
		CO2ExtinguishArea=4,
		/// <summary>InergenExtinguishArea - Inergen extinguishing area (appropriate for buildings)</summary>
		InergenExtinguishArea=5,
		/// <summary>IntermediateCeiling - Area containing intermediate ceiling</summary>
		IntermediateCeiling=6,
		/// <summary>DoubleBottom - Tank containing double bottom</summary>
		DoubleBottom=7,
		/// <summary>RadioDetector - Zone containing radio detectors</summary>
		RadioDetector=8,
		/// <summary>ManualActivationFZ - Manual activation flooding zone</summary>
		ManualActivationFZ=9,
		/// <summary>AutomaticActivationFZ - Automatic activation flooding zone</summary>
		AutomaticActivationFZ=10
	}


	/// <summary>Enumeration AlarmAreaSubtype - Alarm area type</summary>
	public enum AlarmAreaSubtype
	{
		/// <summary>General - Devices inside alarm area are not distiguished</summary>
		General=0,
		/// <summary>Acoustic - Acoustic segment</summary>
		Acoustic=1
	}


	/// <summary>Enumeration InputSubtype - Input type</summary>
	public enum InputSubtype
	{
		/// <summary>General - Standard input</summary>
		General=0,
		/// <summary>ExtinguishPlant - Input LES element</summary>
		ExtinguishPlant=1,
		/// <summary>FPEquipmentFault - Fire protective equipment fault input</summary>
		FPEquipmentFault=2,
		/// <summary>FPEquipmentReleased - Released fire protective equipment input</summary>
		FPEquipmentReleased=3
	}


	/// <summary>Enumeration OutputSubtype - Output type</summary>
	public enum OutputSubtype
	{
		/// <summary>General - Standard output</summary>
		General=0,
		/// <summary>ExtinguishPlant - Output LES element</summary>
		ExtinguishPlant=1,
		/// <summary>MainAudibleSignal - Main audible signal output</summary>
		MainAudibleSignal=2,
		/// <summary>SubAudibleSignal - Sub audible signal output</summary>
		SubAudibleSignal=3,
		/// <summary>MainIndicator - Main indicator output</summary>
		MainIndicator=4,
		/// <summary>FireVentilation - Fire ventilation output</summary>
		FireVentilation=5,
		/// <summary>FireProtectionEquipment - Fire protective equipment output</summary>
		FireProtectionEquipment=6,
		/// <summary>ExtinguishPlantActivation - Extinguish plant activation output</summary>
		ExtinguishPlantActivation=7
	}


	/// <summary>Enumeration ExternalSubtype - External element type</summary>
	public enum ExternalSubtype
	{
		/// <summary>Genereal - Standard external element</summary>
		Genereal=0,
		/// <summary>ExtinguishPlant - External LES element</summary>
		ExtinguishPlant=1
	}


	/// <summary>Enumeration PrinterSubtype - Printer type</summary>
	public enum PrinterSubtype
	{
		/// <summary>General - Indistinguishable printer</summary>
		General=0,
		/// <summary>InternalPrinter - Internal printer</summary>
		InternalPrinter=1,
		/// <summary>ExternalPrinter - External printer</summary>
		ExternalPrinter=2
	}


	/// <summary>Enumeration MasterSystemSubtype - Master system type</summary>
	public enum MasterSystemSubtype
	{
		/// <summary>General - Any type of master system</summary>
		General=0,
		/// <summary>MaxNet - Interface to MaxNet based system</summary>
		MaxNet=1,
		/// <summary>ELS - Interface to ELS system</summary>
		ELS=2
	}


	/// <summary>Enumeration ConnectionSubtype - Connection type</summary>
	public enum ConnectionSubtype
	{
		/// <summary>General - Standard connection</summary>
		General=0,
		/// <summary>MaxNet - Connection by HW specific interface to MaxNet</summary>
		MaxNet=1,
		/// <summary>ELS - Connection by HW specific interface to ELS</summary>
		ELS=2
	}
}
