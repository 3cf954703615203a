namespace GaldeTia.Data.Domain.Definition.Entities
{
    /// <summary>
    /// A user of the domain: the identity a user logs in with.
    /// </summary>
    public interface IUser : RALROVO.Core.Access.Authentication.IRalrovoIdentity
    {
    }

    /// <summary>
    /// A device subscribed to notifications, logged in on a user's behalf; Name is the device's.
    /// No identity of this server is one (the domain registers devices, it logs in users).
    /// </summary>
    public interface ISubscriptionDevice
    {
        string Name { get; }
    }
}

namespace RALROVO.Core.Access.Authentication
{
    /// <summary>
    /// A logged user's identity is the domain's user.
    /// </summary>
    public partial class Identity : GaldeTia.Data.Domain.Definition.Entities.IUser
    {
    }
}
