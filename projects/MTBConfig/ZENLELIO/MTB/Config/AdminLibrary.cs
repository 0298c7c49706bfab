namespace ZENLELIO.MTB.Config
{
	// Delegate declarations
	public delegate void AdminPriviledgesChangedHandler(bool hasAdminPriviledges);
}
