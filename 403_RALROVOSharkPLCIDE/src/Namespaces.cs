// A namespace the UniPi module's files import and no part declares (declared empty here: an empty namespace
// of another assembly is not seen).
namespace RALROVO.ApplicationModel.Messaging { }
