// Stand-in for the Google Mobile Ads plug-in (GoogleMobileAds.Api): it reaches no network and
// only prints the banner request.
using System;

namespace GoogleMobileAds.Api;

public enum AdPosition { Top }

public class AdSize {
    public static readonly AdSize Banner = new AdSize { width = 320, height = 50 };
    public int width, height;
}

public class AdRequest {
    public class Builder {
        public AdRequest Build() => new AdRequest();
    }
}

public class BannerView {
    readonly string adUnitId;
    readonly AdSize size;
    readonly AdPosition position;

    public BannerView(string adUnitId, AdSize size, AdPosition position) {
        this.adUnitId = adUnitId;
        this.size = size;
        this.position = position;
    }

    public void LoadAd(AdRequest request) {
        Console.WriteLine($"[ads] banner {size.width}x{size.height} at {position} requested for {adUnitId}");
    }
}
