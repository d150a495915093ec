

/*
 * Lets an owner of any enum type expose its debuff module and notification target.
 */
namespace Debuffs
{
    public interface IDebuffModuleOwner<T> where T : System.Enum
    {
        DebuffModule<T> GetDebuffModule();

        INotificationTarget GetNotificationTarget();
    }
}
