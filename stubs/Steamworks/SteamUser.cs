// Stand-in for Steamworks.NET's SteamUser, SteamFriends, SteamApps and CSteamID (Steam is not available here): they answer as Steam does with no user signed in.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public static readonly CSteamID Nil = new();

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return CSteamID.Nil;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return "";
        }

        public static bool SetRichPresence(string pchKey, string pchValue)
        {
            return false;
        }
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = "";
            return 0;
        }
    }
}
