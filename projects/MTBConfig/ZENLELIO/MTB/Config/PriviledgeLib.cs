namespace ZENLELIO.MTB.Config
{
	// Delegate declaration
	public delegate void PriviledgesChangedHandler(bool hasPriviledges);
}
