/*
 * Configures the shared writer with this model's expected product ID and its display name.
 */
namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAxiolab5 : WriteConfigAxioScopeLabBase
    {
        public WriteConfigAxiolab5()
            : base("GEM_MainControlLab", "Axiolab 5")
        {
        }
    }
}
