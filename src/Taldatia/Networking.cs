using H3MP;
using H3MP.Networking;

namespace Taldatia
{
    /// <summary>
    /// Reads H3MP's session state: a session runs while H3MP has its manager object.
    /// </summary>
    public static class Networking
    {
        public static bool ServerRunning()
        {
            return Mod.managerObject != null;
        }

        public static bool IsHost()
        {
            return ServerRunning() && ThreadManager.host;
        }

        public static bool IsClient()
        {
            return ServerRunning() && !ThreadManager.host;
        }
    }
}
