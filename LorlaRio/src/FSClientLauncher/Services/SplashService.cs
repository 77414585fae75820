using System;

namespace LorlaRio.FSClientLauncher.Services
{
	public class SplashService
	{
		public static readonly SplashService Get = new SplashService();


		public event EventHandler OnHideSplash;

		private SplashService()
		{ }

		public void HideSplash()
		{
			// invoke if any event handler is registered
			OnHideSplash?.Invoke(this, EventArgs.Empty);
		}
	}
}
