
/*
 * Contract for a device that exposes Can29 statistics through a read-only property.
 */
namespace ZENLELIO.MTB.MicControl
{
    public interface IMTBCan29StatisticsDevice
    {
        MTBCan29Statistics Statistics
        { get; }
    }
}
