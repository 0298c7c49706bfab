/*
 * Wraps a beam-splitter position number in a remotable object whose equality, hash and
 * BeamSplitter value all come from that one short. The == and != operators handle null operands
 * themselves and otherwise defer to Equals. Dispose and the finalizer both route into the virtual
 * Dispose(bool), which subclasses may override.
 */
using System;
using System.Security.Permissions;

using ZENLELIO.MTB.Api;
using ZENLELIO.MTB.MicControl;


namespace ZENLELIO.MTB.MicControl
{
  /// <summary>
  /// Identifies a position in the dichroic beamsplitter in the 
  /// DichroicBeamSplitterChanger
  /// <seealso cref="MTBWavelengthArea" />
  /// <seealso cref="MTBDichroicBeamSplitterChanger" />
  /// </summary>  
  public class MTBDichroicBeamSplitterWavelength: MarshalByRefObject, IMTBDichroicBeamSplitterWavelength
  {
    private short m_BeamSplitter;

    public MTBDichroicBeamSplitterWavelength(short beamSplitter)
    {
      m_BeamSplitter = beamSplitter;
    }

    ~MTBDichroicBeamSplitterWavelength()
    {
      Dispose(false);
    }

    /// <summary>
    /// Two null operands are equal, and null never equals a non-null instance.
    /// </summary>
    public static bool operator==(MTBDichroicBeamSplitterWavelength left, MTBDichroicBeamSplitterWavelength right)
    {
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

    public static bool operator!=(MTBDichroicBeamSplitterWavelength left, MTBDichroicBeamSplitterWavelength right)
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
      // Returning null gives the remoted object no lease, so it is not collected when a lease
      // times out.
      return null;
    }

    /// <summary>
    /// Determines whether the specified MTBDichroicBeamSplitterWavelength object is equal to this instance.
    /// </summary>        
    public override bool Equals(object obj)
    { 
      if(obj == null)
        return false;

      // A direct cast, so an argument of another type throws InvalidCastException instead of
      // returning false.
      MTBDichroicBeamSplitterWavelength toCompare = (MTBDichroicBeamSplitterWavelength)obj;
      if (m_BeamSplitter == toCompare.m_BeamSplitter)
        return true;
      else
        return false;
    }        

    /// <summary>
    /// Gets the hashcode.
    /// </summary>
    public override int GetHashCode()
    {
      // The short widens to int, so equal positions give equal hashes, for example position 3
      // hashes to 3.
      return  m_BeamSplitter;
    }

    public short BeamSplitter
    {
      get
      {
        return m_BeamSplitter;
      }
    }

    protected virtual void Dispose(bool disposing)
    {}

    public void Dispose()
    {
      Dispose(true);
      // Dispose(true) has already run, so the finalizer's Dispose(false) call is suppressed.
      GC.SuppressFinalize(this);
    }

  }
}
