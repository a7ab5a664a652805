namespace Server
{
	public static class Games
	{
		public static void Serve(WebServer web)
		{
		}
	}
}
