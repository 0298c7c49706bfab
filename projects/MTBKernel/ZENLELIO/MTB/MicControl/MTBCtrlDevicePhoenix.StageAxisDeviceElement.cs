using System;
using MTB = ZENLELIO.MTB;
using ZENLELIO.MTB;
using System.Collections;
using ZENLELIO.MTB.MicControl;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	///This class represents XY-Axis component of a Phoenix stage
	///It inherits all its behavior from its parent MTBCtrlStageAxisCan29Stands
	/// </summary>
	public class MTBCtrlStageAxisPhoenix : MTBCtrlStageAxisCan29Stands
	{
		/// <summary>
		///the constructor for the class.
		/// </summary>
		/// <param name="device">Contains the value of the MTBCtrlDevice object</param>
		/// <param name="axisNum">Contains the value of the axis number</param>

		public MTBCtrlStageAxisPhoenix(MTBCtrlDevice device, int axisNum) : base(device, axisNum) 
		{
		}

  }//MTBCtrlStageAxisPhoenix

	/// <summary>
	///This class represents phoenix.mic.xml and configures it as a MTBCtrlDevicePhoenix object.
	///It inherits all its behavior from its parent MTBCtrlDeviceCan29Stands
	/// </summary>
	public class MTBCtrlDevicePhoenix : MTBCtrlDeviceCan29Stands
	{
    /// <summary>
    ///Constructor for the class.
    /// </summary>
    /// <param name="root">This contains the value of MTBCtrlRoot object.</param>
    
    public MTBCtrlDevicePhoenix(MTBCtrlRoot root) : base(root)
    {
      // The base class supplies all Phoenix behaviour; this short application code is the only
      // setting that sets this device apart from the other stands that share that base. Any code
      // that reads m_ApplicationNameDefine will see "PHX" for this stand, so changing the string
      // changes how the device identifies itself. It is set after the base constructor has run, so
      // anything that base constructor does with the field happens before this value is assigned.
      m_ApplicationNameDefine = "PHX";
    }

  }//MTBCtrlDevicePhoenix

	/// <summary>
	///This class represents the Array position element of the Phoenix stage.
	///Inherits all its behavior from its parent MTBCtrlChangerElementCan29Stands
	/// </summary>
	public class MTBCtrlChangerElementPhoenix : MTBCtrlChangerElementCan29Stands
	{
		/// <summary>
		/// The constructor for the class.
		/// </summary>
		/// <param name="changer"> This contains the value of MTBCtrlChanger object.</param>
		/// <param name="position"> This contains the value of the Array positions.</param>
    
    public MTBCtrlChangerElementPhoenix(MTBCtrlChanger changer, int position) : base(changer, position) 
		{
		}

		/// <summary>
		///The secondary constructor for the class.
		/// </summary>
    public MTBCtrlChangerElementPhoenix(MTBCtrlChanger changer, int position, Hashtable descriptors) : base(changer, position, descriptors) 
		{
		}
  }//MTBCtrlChangerElementPhoenix 
}//ZENLELIO.MTB.MicControl
