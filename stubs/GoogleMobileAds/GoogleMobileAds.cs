// Stand-in for Google Mobile Ads' Unity plugin (GoogleMobileAds.Api: BannerView, InterstitialAd, AdRequest, AdSize, AdPosition):
// no ad is ever filled. Every load request fails with "No fill"; nothing is shown.
using System;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top,
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);
		public static readonly AdSize Leaderboard = new AdSize(728, 90);

		public AdSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }
	}

	public class AdRequest
	{
		private AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class BannerView
	{
		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
		}

		// No fill: the banner stays empty.
		public void LoadAd(AdRequest request)
		{
		}

		public void Destroy()
		{
		}
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdClosed;

		public InterstitialAd(string adUnitId)
		{
		}

		public void LoadAd(AdRequest request)
		{
			EventHandler<AdFailedToLoadEventArgs> handler = AdFailedToLoad;
			if (handler != null)
			{
				handler(this, new AdFailedToLoadEventArgs { Message = "No fill" });
			}
		}

		public bool IsLoaded()
		{
			return false;
		}

		public void Show()
		{
		}

		public void Destroy()
		{
		}
	}
}
