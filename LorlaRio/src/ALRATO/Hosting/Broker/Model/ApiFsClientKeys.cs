/*
 * Static string constants that name client setting keys; the fields are not readonly, so code
 * elsewhere can reassign them.
 */
namespace ALRATO.Hosting.Broker.Model
{
	public class ApiFsClientKeys
	{
		public static string Title = "title";

		public static string Broker = "broker";

		public static string Language = "language";

		public static string Theme = "theme";

		public static string NoDomainAuth = "noDomainAuth";

		public static string Support = "support";

		public static string DevBroker = "devBroker";

		public static string LookAndFeel = "lookAndFeel";

		public static string SplashImage = "splashImage";
	}
}
