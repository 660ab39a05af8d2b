// Stand-in for Steamworks.NET's SteamAPI: no store client runs here, so it never starts.
namespace Steamworks
{
	public static class SteamAPI
	{
		public static bool Init()
		{
			return IsSteamRunning();
		}

		public static bool IsSteamRunning()
		{
			return false;
		}
	}
}
