/*
 * Configures the shared writer with the product ID this model must report and the display name
 * used in errors.
 */
namespace ZENLELIO.MTB.Config
{
    public class WriteConfigAxioscope57 : WriteConfigAxioScopeLabBase
    {
        public WriteConfigAxioscope57()
            : base("GEM_MainControlScope", "Axioscope 5/7/Vario")
        {
        }
    }
}
