namespace Server
{
	public static class Pages
	{
		public static void Serve(WebServer web)
		{
		}
	}
}
