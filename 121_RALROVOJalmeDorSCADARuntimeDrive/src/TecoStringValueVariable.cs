/*
 * Declares three enums for Teco data types, register kinds and TPG variants, each with explicit
 * values counting up from zero.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Teco {
	public enum TecoDataType {
		typeBool = 0,
		typeByte = 1,
		typeInt = 2,
		typeLong = 3,
		typeReal = 4,
		typeTpg = 5,
		typeTime = 6
	};

	public enum TecoRegisterType {
		regX = 0,
		regY = 1,
		regS = 2,
		regR = 3,
		regDB = 4
	};

	public enum TecoTPGType {
		tpgHoursSequential = 0,
		tpgHoursDefined = 1,
		tpgHoursMinsDefined = 2,
		tpgStructured = 3
	};
}
