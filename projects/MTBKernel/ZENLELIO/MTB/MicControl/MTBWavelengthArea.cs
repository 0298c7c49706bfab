using System;

namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// To identify elements in the PrismChanger with wavelength values. 
  /// </summary>
  public class MTBWavelengthArea: MarshalByRefObject
  { 
    /// <summary> 
    /// The m_lowValue is inclusive in each case 
    /// </summary> 
    protected short  m_LowValue;  
    /// <summary> 
    /// The m_highValue is inclusive in each case 
    /// </summary> 
    protected short  m_HighValue;  
    /// <summary> 
    /// The transmission/reflection efficiency value in percent; -1 if unknown
    /// </summary> 
    protected double m_Efficiency;  
 
    public MTBWavelengthArea(short lowValue, short highValue) 
    { 
      m_LowValue  = lowValue; 
      m_HighValue = highValue; 
      // Without an efficiency the area equals only areas whose efficiency is also unknown.
      m_Efficiency= -1.0; 
    } 

    public MTBWavelengthArea(short lowValue, short highValue, double efficiency) 
    { 
      m_LowValue  = lowValue; 
      m_HighValue = highValue; 
      m_Efficiency= efficiency; 
    } 

    ~MTBWavelengthArea()
    {
      Dispose(false);
    }

    public static bool operator==(MTBWavelengthArea left, MTBWavelengthArea right)
    {
      // object.Equals avoids calling this operator recursively on a null check.
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return true;
        else
          return false;
      }
      else
        return left.Equals(right);
    }

    public static bool operator!=(MTBWavelengthArea left, MTBWavelengthArea right)
    {
      if (object.Equals(left, null))
      {
        if (object.Equals(right, null))
          return false;
        else
          return true;
      }
      else
        return !left.Equals(right);
    }

    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
    public override Object InitializeLifetimeService()
    {
      // A null lease keeps the remoted instance alive while its domain runs.
      return null;
    }

    /// <summary>
    /// Determines whether the specified MTBWavelengthArea object is equal to this instance.
    /// </summary>        
    public override bool Equals(object obj)
    { 
      if(obj == null)
        return false;

      MTBWavelengthArea toCompare = obj as MTBWavelengthArea;
      if (object.Equals(toCompare, null))
        return false;
      // All three fields must match exactly, so equal bounds with different or unknown efficiency
      // count as different areas.
      if (m_LowValue == toCompare.m_LowValue && m_HighValue == toCompare.m_HighValue && m_Efficiency == toCompare.m_Efficiency)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Gets the hashcode.
    /// </summary>
    public override int GetHashCode()
    {
      // Efficiency is scaled by 10000 before truncation so fractional percents still affect the
      // hash, e.g. 12.5 gives 125000 and unknown (-1) gives -10000.
      return  m_LowValue ^ m_HighValue ^ ((int)(m_Efficiency * 10000));
    }
    
    protected virtual void Dispose(bool disposing)
    {}

    public void Dispose()
    {
      Dispose(true);
      // After an explicit Dispose the finalizer is skipped, so Dispose(false) never follows
      // Dispose(true).
      GC.SuppressFinalize(this);
    }
  }
}
