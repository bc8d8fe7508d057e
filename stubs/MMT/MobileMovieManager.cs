// Stand-in for Mobile Movie Texture's MMT.MobileMovieManager (no movie ever plays, so disabling them changes nothing).
namespace MMT
{
	public class MobileMovieManager
	{
		public static void DisableAllMovies()
		{
		}
	}
}
