/*
 * Contract for a session whose whole work runs through one Invoke call.
 */
namespace OmapSign
{
    public interface ISession
    {
        void Invoke();
    }
}
