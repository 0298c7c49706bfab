using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Super class for laser module internal components.
  /// </summary>
  public class MTBRTCtrlLaserModuleInternalComponent : MTBCtrlBase, IMTBRTLaserModuleComponent
  {
    #region Constructors

    /// <summary>
    /// Constructor of class MTBRTCtrlLaserModuleInternalComponent
    /// </summary>
    /// <param name="laserModule">
    /// Laser module the component is member of.
    /// </param>
    public MTBRTCtrlLaserModuleInternalComponent(MTBRTCtrlLaserModule laserModule)
    {
      // The module is fixed at construction. The LaserModule setter ignores assignments.
      m_LaserModule = laserModule;
    }

    #endregion Constructors

    #region Members

    /// <summary>Laser module the component is member of</summary>
    protected MTBRTCtrlLaserModule m_LaserModule;
    #endregion Members
    #region IMTBRTLaserModuleComponent memberships
    /// <summary>
    /// Releases the component's resources.
    /// </summary>
    public virtual void Uninitialize()
    {
    }

    /// <summary>
    /// Gets or sets the laser module the instance of this component is belonging to.
    /// </summary>
    public MTBRTCtrlLaserModule LaserModule
    {
      get { return m_LaserModule; }
      // Assignments are ignored on purpose. The interface requires a setter, but membership is set
      // only by the constructor.
      set { return; }
    }
    #endregion IMTBRTLaserModuleComponent memberships

    #region Miscellaneous
    /// <summary>
    /// Gets the MTBCtrlDevice instance handling the communication between API and
    /// the hardware modules.
    /// </summary>
    public virtual MTBCtrlDevice ContainerDevice
    {
      get
      {
        // Throws NullReferenceException if the component was created with a null laser module.
        return m_LaserModule.Device;
      }
    }
    #endregion Miscellaneous
  }
}
