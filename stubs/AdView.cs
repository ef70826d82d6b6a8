// Stand-in for the ad plug-in AdView (not the real one): it shows no ads and only keeps their state for the host to print.
/// <summary>
/// Banner and interstitial ads, as state only.
/// </summary>
public static class AdView
{
	public static bool initialized;
	public static bool bannerShown;
	public static bool interstitialLoaded;
	public static int interstitialsShown;

	/// <summary>
	/// Back to a fresh start, for a new scene.
	/// </summary>
	public static void reset()
	{
		initialized = bannerShown = interstitialLoaded = false;
		interstitialsShown = 0;
	}

	public static void initialize()
	{
		initialized = true;
	}

	public static void showBanner(bool show)
	{
		bannerShown = show;
	}

	public static void loadInterstitialAd()
	{
		interstitialLoaded = true;
	}

	/// <summary>
	/// Shows the loaded interstitial, if there is one, and uses it up.
	/// </summary>
	public static void showInterstitial()
	{
		if (interstitialLoaded)
		{
			interstitialLoaded = false;
			interstitialsShown++;
		}
	}
}
