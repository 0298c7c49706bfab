/*
 * Holds five fixed short values: a beam splitter position and two emission wavelength ranges, each
 * given as a low and a high limit. The constructor sets the values once, and get-only properties
 * read them back. Equality compares all five fields, and the == and != operators route through
 * Equals after handling null operands. Deriving from MarshalByRefObject lets instances be passed
 * by reference across remoting boundaries.
 */
namespace ZENLELIO.MTB.MicControl
{
	using System;
	using System.Security.Permissions;
	using ZENLELIO.MTB.Api;

	/// <summary>
	/// Represents the Wavelength of a Color Beamsplitter
	/// </summary>
	public class MTBColorBeamSplitterWavelengthArea : MarshalByRefObject, IMTBColorBeamSplitterWavelengthArea
	{
		#region Fields

		/// <summary>
		/// Only the constructor assigns these fields, so an instance's value and hash code never
		/// change after creation.
		/// </summary>
		private short m_BeamSplitter;
		private short m_Emission1Low;
		private short m_Emission1High;
		private short m_Emission2Low;
		private short m_Emission2High;

		#endregion

		#region ctor Dtor

		/// <summary>
		/// No range or ordering check is made, so a low limit above its high limit is stored as
		/// given.
		/// </summary>
		public MTBColorBeamSplitterWavelengthArea(short beamSplitter, short emission1Low, short emission1High, short emission2Low, short emission2High)
		{
			this.m_BeamSplitter = beamSplitter;
			this.m_Emission1Low = emission1Low;
			this.m_Emission1High = emission1High;
			this.m_Emission2Low = emission2Low;
			this.m_Emission2High = emission2High;
		}

		~MTBColorBeamSplitterWavelengthArea()
		{
			this.Dispose(false);
		}

		#endregion

		#region Operator Overloading

		public static bool operator ==(MTBColorBeamSplitterWavelengthArea left, MTBColorBeamSplitterWavelengthArea right)
		{
			// A null left operand equals only a null right operand; otherwise Equals decides, and
			// it returns false for a null right operand.
			if (object.Equals(left, null))
			{
				if (object.Equals(right, null))
					return true;

				return false;
			}

			return left.Equals(right);
		}

		public static bool operator !=(MTBColorBeamSplitterWavelengthArea left, MTBColorBeamSplitterWavelengthArea right)
		{
			if (object.Equals(left, null))
			{
				if (object.Equals(right, null))
					return false;

				return true;
			}

			return !(left.Equals(right));
		}

		/// <summary>
		/// Obtains a lifetime service object to control the lifetime
		/// policy for this instance. 
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.Infrastructure)]
		public override object InitializeLifetimeService()
		{
			//Returning NULL will set the life time to infinity
			return null;
		}

		public override bool Equals(object obj)
		{
			// A null or differently typed argument fails this test, so Equals(null) returns false.
			if (!(obj is MTBColorBeamSplitterWavelengthArea))
				return false;

			MTBColorBeamSplitterWavelengthArea cmp = (MTBColorBeamSplitterWavelengthArea)obj;

			if (m_BeamSplitter == cmp.m_BeamSplitter &&
				m_Emission1Low == cmp.m_Emission1Low &&
				m_Emission1High == cmp.m_Emission1High &&
				m_Emission2Low == cmp.m_Emission2Low &&
				m_Emission2High == cmp.m_Emission2High)
			{
				return true;
			}

			return false;

		}

		public override int GetHashCode()
		{
			// Equal values cancel under XOR: 500 for both Emission1 limits adds 0, so the other
			// three fields set the hash.
			return (int)(m_Emission1Low ^ m_Emission1High ^ m_BeamSplitter ^ m_Emission2Low ^ m_Emission2High);
		}

		#endregion

		#region Properties & Indexer

		/// <summary>
		/// Gets the BeamSplitter position.
		/// </summary>
		public Int16 BeamSplitter
		{
			get 
			{
				return this.m_BeamSplitter;
			}
		}

		/// <summary>
		/// Gets the Emission-Wavelength low-limit.
		/// </summary>
		public Int16 Emission1Low
		{
			get 
			{
				return this.m_Emission1Low;
			}
		}

		/// <summary>
		/// Gets the Emission-Wavelength high-limit.
		/// </summary>
		public Int16 Emission1High
		{
			get 
			{
				return this.m_Emission1High;
			}
		}

		public Int16 Emission2Low
		{
			get 
			{
				return this.m_Emission2Low;
			}
		}

		public Int16 Emission2High
		{
			get 
			{
				return this.m_Emission2High;
			}
		}
		#endregion

		#region Protected

		/// <summary>
		/// The body is empty, so Dispose and the finalizer release nothing, though overrides may
		/// add cleanup.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion
		
		#region IDisposable Members

		public void Dispose()
		{
			this.Dispose(true);
			// This stops the finalizer from calling Dispose(false) after Dispose(true) has already
			// run.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
