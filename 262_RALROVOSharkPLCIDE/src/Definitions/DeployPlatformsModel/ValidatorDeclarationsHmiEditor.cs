/*
 * Registers four LCD deploy-platform validators, each keyed by "lcd" and a platform id. PLC
 * targets use TextTemplateMemoryValidatorWrapper and terminal targets use
 * TerminalTextTemplateValidator. Each validator is paired with a memory validator type and an
 * entry memory registration type.
 */
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Validation;
using MemReg = RALROVO.SharkPLC.IDE.Definitions.HmiEditor.HT101EntryMemoryRegistration;
using MemReg2 = RALROVO.SharkPLC.IDE.Definitions.HmiEditor.EntryMemoryRegistrationBase;


namespace RALROVO.SharkPLC.IDE.Definitions.DeployPlatformsModel
{
	public static class ValidatorDeclarationsHmiEditor
	{
		/// <summary>
		/// PLC targets whitelist the TpgSt type group in addition to the platform-specific group,
		/// which is the only group in the terminal whitelist.
		/// </summary>
		private static string[] PlcPlatformsWithLcd_Whitelist =
		{
			"RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.LcdDisplayPlatformSpecificValidators",
			"RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.LcdDisplayTpgStTypeValidators"
		};

		private static string[] TerminalPlatformsWithLcd_Whitelist =
		{
			"RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.LcdDisplayPlatformSpecificValidators",
		};

		private static string[] PlatformsWithLcd_Blacklist =
		{
			"RALROVO.SharkPLC.IDE.Definitions.Validation.HmiEditor.NonLcdDisplayPlatformSpecificValidators",
		};

		/// <summary>
		/// Validators based on HT102 are paired with the HT101 entry memory registration.
		/// </summary>
		[DeployPlatformValidatorAttribute("lcd", "plc_uplc_lcd")]
		public static IDeployPlatformValidator HT102BasedValidator_PLC =
			new TextTemplateMemoryValidatorWrapper<HT102BasedMemoryValidator, MemReg>(PlcPlatformsWithLcd_Whitelist, PlatformsWithLcd_Blacklist);

		[DeployPlatformValidatorAttribute("lcd", "terminal_uplc_lcd")]
		public static IDeployPlatformValidator HT102BasedValidator_Terminal =
			new TerminalTextTemplateValidator<HT102BasedMemoryValidator, MemReg>(TerminalPlatformsWithLcd_Whitelist, PlatformsWithLcd_Blacklist);


		/// <summary>
		/// Validators based on HT200 are paired with the base entry memory registration type.
		/// </summary>
		[DeployPlatformValidatorAttribute("lcd", "plc_linux_lcd")]
		public static IDeployPlatformValidator HT200BasedValidator_PLC =
			new TextTemplateMemoryValidatorWrapper<HT200BasedMemoryValidator, MemReg2>(PlcPlatformsWithLcd_Whitelist, PlatformsWithLcd_Blacklist);

		/// <summary>
		/// This is the only declaration that passes null for both the whitelist and the blacklist.
		/// </summary>
		[DeployPlatformValidatorAttribute("lcd", "terminal_linux_mv")]
		public static IDeployPlatformValidator HT200BasedValidator_Terminal =
			new TerminalTextTemplateValidator<HT200BasedMemoryValidator, MemReg2>(null, null);
	}
}
