namespace Server
{
	public static class Gifts
	{
		public static void Serve(WebServer web)
		{
		}
	}
}
