/*
 * Holds five short wavelength values for a reflector selection (excitation low and high, beam
 * splitter, emission low and high), fixed at construction and readable only through properties.
 * Equality compares all five fields, and the == and != operators deal with null on either side
 * before handing off to Equals. Because the class derives from MarshalByRefObject and
 * InitializeLifetimeService returns null, a remoting lease never expires the object. Dispose and
 * the finalizer both lead into an empty virtual Dispose(bool).
 */
using System;
using ZENLELIO.MTB.Api;

namespace ZENLELIO.MTB.MicControl
{
    /// <summary>
    /// MTB-API: Eine Klasse mit der die Auswahl den Filterwürfelbereiches beschrieben werden kann.
    /// </summary>
    public class MTBReflectorWavelengthArea : System.MarshalByRefObject, IMTBReflectorWavelengthArea
    {
        /// <summary>
        /// Set only in the constructor and never changed afterwards, so the hash code of an
        /// instance stays stable.
        /// </summary>
        private short m_ExcitationLow;
        private short m_ExcitationHigh;
        private short m_BeamSplitter;
        private short m_EmissionLow;
        private short m_EmissionHigh;

        /// <summary>
        /// Stores the values as given, without checking range or that a low value is below its high
        /// value.
        /// </summary>
        public MTBReflectorWavelengthArea(short excitationLow, short excitationHigh, short beamSplitter, short emissionLow, short emissionHigh)
        {
            m_ExcitationLow = excitationLow;
            m_ExcitationHigh = excitationHigh;
            m_BeamSplitter = beamSplitter;
            m_EmissionLow = emissionLow;
            m_EmissionHigh = emissionHigh;
        }

        ~MTBReflectorWavelengthArea()
        {
            Dispose(false);
        }

        public static bool operator ==(MTBReflectorWavelengthArea left, MTBReflectorWavelengthArea right)
        {
            // object.Equals is used instead of == so that this operator does not call itself
            // recursively.
            if (object.Equals(left, null))
            {
                if (object.Equals(right, null))
                {
                    return true;
                }
                return false;
            }
            else
            {
                // Here left is not null; Equals returns false when right is null.
                return left.Equals(right);
            }
        }

        public static bool operator !=(MTBReflectorWavelengthArea left, MTBReflectorWavelengthArea right)
        {
            if (object.Equals(left, null))
            {
                if (object.Equals(right, null))
                {
                    return false;
                }
                return true;
            }
            else
            {
                return !left.Equals(right);
            }
        }

        // Erlaube es diesem Objekt ewig zu leben.
        // Übersteuere diese Funktion um die Lebensdauer einzuschränken.
        // Ist die Lebensdauer dieses Objektes zu kurz kann eine Exception auftreten.
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            MTBReflectorWavelengthArea other = obj as MTBReflectorWavelengthArea;
            // The cast to object makes this a reference check and avoids recursing into the
            // overloaded == operator.
            if ((object)other == null)
                return false;

            if (m_ExcitationLow == other.m_ExcitationLow &&
            m_ExcitationHigh == other.m_ExcitationHigh &&
            m_BeamSplitter == other.m_BeamSplitter &&
            m_EmissionLow == other.m_EmissionLow &&
            m_EmissionHigh == other.m_EmissionHigh)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal objects get equal hashes, but swapped values collide: (1,2,0,0,0) and
            // (2,1,0,0,0) both give 3.
            return m_ExcitationLow ^ m_ExcitationHigh ^ m_BeamSplitter ^ m_EmissionLow ^ m_EmissionHigh;
        }

        public short ExcitationLow
        {
            get { return m_ExcitationLow; }
        }

        public short ExcitationHigh
        {
            get { return m_ExcitationHigh; }
        }

        public short BeamSplitter
        {
            get { return m_BeamSplitter; }
        }

        public short EmissionLow
        {
            get { return m_EmissionLow; }
        }

        public short EmissionHigh
        {
            get { return m_EmissionHigh; }
        }

        /// <summary>
        /// Receives true from Dispose() and false from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Prevents the finalizer from calling Dispose(false) again after an explicit Dispose.
            GC.SuppressFinalize(this);
        }
    }
}
