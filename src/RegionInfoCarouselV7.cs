/*
 * Shows a fullscreen view of one region: its name, location and description, plus a carousel
 * holding a RegionInfoModuleV7 for it. CreateMe runs Init to get the focus camera from the game
 * root, and SetData registers the region as a point of interest on that camera. OnPooled
 * unregisters from the camera.
 */
using UnityEngine;

public class RegionInfoCarouselV7 : UIModule
{
	[SerializeField] private UILabel nameLabel;
	[SerializeField] private UILabel positionLabel;
	[SerializeField] private UILabel descriptionLabel;
	
	static readonly string prefabName = "UIPrefabs/RegionInfoCarouselV7";
	
	GameRoot gameRoot;
	FocusCameraManagerV5 focusCamera;
	
	Region region;
	
	UIInfoCarousel infoCarousel;
	
	public static RegionInfoCarouselV7 CreateMe()
	{
		RegionInfoCarouselV7 m = UIModule.GetModuleByType<RegionInfoCarouselV7>(prefabName);
		m.Init();
		return m;
	}
	
	void Init()
	{
		isFullscreen = true;
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		focusCamera = gameRoot.FocusCameraManager;
		focusCamera.IsOffset(this, true);
	}
	
	protected override void OnPooled ()
	{
		if (focusCamera != null)
		{
			focusCamera.UnregisterModule(this);
		}
		
		region = null;
		
		base.OnPooled ();
	}

	public void SetData(Region region)
	{
		// Pools the previous carousel and camera points of interest first, so calling SetData
		// again replaces rather than stacks content.
		Reset();
		
		this.region = region;
		focusCamera.AddPointOfInterest(this, this.region);
		RegionInfoModuleV7 m = RegionInfoModuleV7.CreateMe();
		infoCarousel.AddUIModule(m);
		m.SetData(this.region, null, null, null);
		// Regions with a custom name show it; others fall back to their type string.
		if (region.HasCustomName)
			nameLabel.text = this.region.NameLocalize;
		else
			nameLabel.text = RegionInfoModuleV7.TypeString(this.region);
		
		positionLabel.text = RegionInfoModuleV7.LocationString(this.region);
		descriptionLabel.text = RegionInfoModuleV7.DescriptionString(this.region);
	}
	
	public void Reset()
	{
		PoolChildren();
		focusCamera.ClearPointsOfInterest(this);
		
		region = null;
		
		infoCarousel = UIInfoCarousel.CreateMe(false);
		AddChild(infoCarousel);
	}
}
