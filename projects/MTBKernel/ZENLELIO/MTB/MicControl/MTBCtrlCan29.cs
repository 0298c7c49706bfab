/*
 * Runs a request/answer protocol with one node over 29-bit CAN messages sent through m_CanPort. It
 * reads and writes that node's descriptor entries, each addressed by an ID and an entry number,
 * and reads identity strings, caching most of them after the first non-empty answer. A write
 * session locks descriptors through LockDescriptor, writes entries, then sends an update and
 * clears the lock through UpdateDescriptor. SendReadMultipleCan29Msg shares a flag, a list and an
 * event with AnalyseMessage, which collects incoming answers until one ends the wait.
 * MTBCan29Descriptor decodes an answer laid out as ID at byte 0, entry at byte 2, type byte at 3
 * and value from byte 4.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using ZENLELIO.MTB.ClientLayer;
using BelbeNia;
using ZENLELIO.MTB.Api;
using System.Xml;
using System.Text;
using System.Runtime.CompilerServices;

namespace ZENLELIO.MTB.MicControl
{
	public class MTBCtrlCan29Device : MTBCtrlCanPortDevice
	{
		// For Multi answers
		private ArrayList				m_MultipleAnswers		=	new			ArrayList();
		/// <summary>
		/// Signalled by AnalyseMessage when a 0x09 answer arrives; as an AutoResetEvent it releases
		/// one waiter and then resets itself.
		/// </summary>
		private AutoResetEvent			m_SyncMultipleAnswers	=	new			AutoResetEvent(false);
		/// <summary>
		/// Gates collection: incoming messages are ignored unless SendReadMultipleCan29Msg is
		/// waiting for answers.
		/// </summary>
		private bool					m_ReadingMultipleAnswers =	false;
		

		/// <summary>
		/// Target address for the BIOS and CPU queries; InitFromXML copies it from the node address
		/// after base configuration.
		/// </summary>
		protected int					m_CanBIOSNodeAddress					;

		public MTBCtrlCan29Device	( MTBCtrlRoot root ) : base( root )
		{
		}
		
		protected virtual void	AnalyseMessage					(	CZCom_MessageType	msgType,
																	short				destAddr,
																	short				sourceAddr,
																	short				cmdClass,
																	short				cmdNr,
																	short				cmdSubNr,
																	short				PID,
																	object				message		)
		{
			// Only Multi Answer expected ?
			if ( !m_ReadingMultipleAnswers) return;

			// Keeps only 29-bit messages from this node addressed to 0x10, the same value as
			// CAN_PSP_HACCESS, which requests use as their source address.
			if ( msgType != CZCom_MessageType.CZCom_MessageType_CAN29 || destAddr != 0x10 || sourceAddr != (short)m_CanNodeAddress)
				return;

			switch ( cmdClass)
			{
				// Collected without waking the waiter, so any number of these can arrive before
				// the terminating message.
				case 0x05:
				{
					// Answer Message
					m_MultipleAnswers.Add( message);
					break;
				}
				// Also stored, so the message that ends the wait is always the last element of the
				// array returned to the caller.
				case 0x09:
				{
					// Answer Error Message
					m_MultipleAnswers.Add( message);
					m_SyncMultipleAnswers.Set();
					break;
				}			
			}

		}

		const				short	CAN_PSP_HACCESS			=	16;	// 0x10
		const				short	CAN_PSP_FCT_PID_ALLROW	=	21;	// 0x15

		/// <summary>
		/// 	Notification of a received Can Message.
		///		This function gets called from the message a thread holding worker
		/// </summary>
		/// <param name="message"></param>
		protected virtual void OnCanMessageReceived		(	CZCom_MessageType	msgType,
															short				destAddr,
															short				sourceAddr,
															short				cmdClass,
															short				cmdNr,
															short				cmdSubNr,
															short				PID,
															object				message		)
		{
			AnalyseMessage	(	msgType,
								destAddr,
								sourceAddr,
								cmdClass,
								cmdNr,
								cmdSubNr,
								PID,
								message		);
		}
		/// <summary>
		/// 	Notification of a received Can Message.
		///		This function gets called from the message a thread holding worker and imediately when sending a message
		/// </summary>
		/// <param name="message"></param>
		protected virtual void OnCanMessageReceivedSync	(	CZCom_MessageType	msgType,
															short				destAddr,
															short				sourceAddr,
															short				cmdClass,
															short				cmdNr,
															short				cmdSubNr,
															short				PID,
															object				message		)
		{
			AnalyseMessage	(	msgType,
				destAddr,
				sourceAddr,
				cmdClass,
				cmdNr,
				cmdSubNr,
				PID,
				message		);
		}

		public bool SendReadMultipleCan29Msg(				short			destAddr,
															short			sourceAddr,
															short			cmdClass,
															short			cmdNr,
															short			cmdSubNr,
															object			data,
															out object		readData,
															short			PID,
															int				timeOut
														)
		{
			// Callers get their own input back on every false return.
			readData							=	data;

			// Only for Generic messages
			if ( cmdClass != CAN_PSP_FCT_PID_ALLROW) return false;

			// Flag set and event reset before sending, because the sync callback can run during
			// SendMessage itself and its answers would otherwise be dropped or leave a stale
			// signal.
			m_ReadingMultipleAnswers			=	true;
			m_SyncMultipleAnswers.Reset();
			
			m_MultipleAnswers.Clear();

			if ( !m_CanPort.SendMessage(	CZCom_MessageType.CZCom_MessageType_CAN29,
											destAddr,
											sourceAddr,
											cmdClass,
											cmdNr,
											cmdSubNr,
											PID,
											data
										) ) return false;

			// A timeout of 0 means 2000 ms; e.g. 500 waits 500 ms. Only a 0x09 answer can end the
			// wait early.
			bool	Result				=	m_SyncMultipleAnswers.WaitOne( timeOut == 0 ? 2000 : timeOut, false);

			// Cleared whether the wait succeeded or timed out, so late answers are not collected.
			m_ReadingMultipleAnswers	=	false;
			if ( !Result) return false;

			// Returns an object[] of the raw messages in arrival order.
			readData							=	m_MultipleAnswers.ToArray();

			return true;
		}

		public object ReadDescriptor(bool isDescriptor, short descriptorID, byte descriptorNr, Type dataType)
		{
			object data;

			byte[] descr = MTBTool.ConvertCan29Data(descriptorID, descriptorNr);
			// isDescriptor selects between 0x04 and 0x06 in the request; the descriptor ID and
			// entry number go in as bytes built by ConvertCan29Data.
			bool result = m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x18, CAN_PSP_FCT_PID_ALLROW, (short)(isDescriptor ? 0x04 : 0x06), descr, out data, CanProcID, 0);
			byte[] myData = (byte[])data;
			// The answer must echo the requested ID in bytes 0-1 and the entry in byte 2, and its
			// type byte at 3 must be non-zero (0 is NothingD); otherwise the read counts as
			// failed.
			if (!result || (MTBTool.ConvertCan29Short(myData, 0) != descriptorID) || (myData[2] != descriptorNr) || (myData[3] == 0))
			{
				// ID and entry are formatted as hex, e.g. ID 42 and entry 3 become "2A" and "3".
				throw new MTBException(MTBResource.Instance.GetResString("errDescriptor"), MTBExceptionCode.InternalError, descriptorID.ToString("X"), descriptorNr.ToString("X"));
			}

			// With a type given, the value is decoded from byte 4 onward; with null, the whole raw
			// answer array is returned.
			if (dataType != null)
				return MTBTool.ConvertCan29Data(myData, 4, dataType);

			return data;
		}
		public void WriteDescriptor(bool isDescriptor, short descriptorID, byte descriptorNr, Type dataType, object descriptor)
		{
			object data;

			byte	clientType;

			// Maps the CLR type to the wire type byte, the inverse of DataSystemType; LongD and
			// ULongD stand for 32-bit int and uint.
			if (dataType == typeof(string))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.StringD;
			}
			else if (dataType == typeof(sbyte))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.SByteD;
			} 
			else if (dataType == typeof(byte))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.UByteD;
			} 
			else if (dataType == typeof(short))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.ShortD;
			} 
			else if (dataType == typeof(ushort))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.UShortD;
			} 
			else if (dataType == typeof(int))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.LongD;
			} 
			else if (dataType == typeof(uint))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.ULongD;
			} 
			else if (dataType == typeof(float))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.FloatD;
			} 
			else if (dataType == typeof(double))
			{
				clientType = (byte)MTBCan29Descriptor.DescriptorDataType.DoubleD;
			} 
			else
				return;
					
			byte[] descr = MTBTool.ConvertCan29Data(descriptorID, descriptorNr, clientType, descriptor);
			// Same exchange as ReadDescriptor with 0x19; isDescriptor selects 0x10 or 0x05.
			bool result = m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x19, CAN_PSP_FCT_PID_ALLROW, (short)(isDescriptor ? 0x10 : 0x05), descr, out data, CanProcID, 0);
			// Success requires the answer's first two bytes to decode to 0x0000.
			if (!result || (MTBTool.ConvertCan29Short((byte[])data, 0) != 0x0000))
			{
				throw new MTBException(MTBResource.Instance.GetResString("errDescriptor"), MTBExceptionCode.InternalError, descriptorID.ToString("X"), descriptorNr.ToString("X"));
			}
			return;
		}

		/// <summary>
		/// Local view of the node's lock state, updated only from answers and failures in
		/// LockDescriptor and cleared by UpdateDescriptor.
		/// </summary>
		private bool m_DescriptorLocked = false;

		public bool LockDescriptor(bool bLock)
		{
			// Requesting the state already held sends nothing and reports success.
			if (m_DescriptorLocked == bLock) return true;

			object data;
			byte[] arg = new byte[1] { (byte)(bLock ? 0x01 : 0x00) };

			try
			{
				if (!m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x19, CAN_PSP_FCT_PID_ALLROW, 0x20, arg, out data, CanProcID, 0))
				{
					// On a failed send the state is recorded as the opposite of the request, so
					// the method returns false.
					m_DescriptorLocked = !bLock;
					return false;
				}
				if ( data != null)
				if ((((Byte[])data)[0] == ((bLock) ? 0x01 : 0x00)))
				{
					m_DescriptorLocked = bLock;
				}
			}
			catch
			{
				m_DescriptorLocked = !bLock;
			}

			// True only when the recorded state now matches the request.
			return (m_DescriptorLocked == bLock);
		}
		public bool UpdateDescriptor()
		{
			// Without a prior successful lock nothing is sent and false is returned.
			if (!m_DescriptorLocked) return false;

			try
			{
				// Fire-and-forget: no answer is read and any exception is swallowed.
				m_CanPort.SendMessage(CZCom_MessageType.CZCom_MessageType_CAN29, (short)CanNodeAddress, 0x10, 0x1B, 0x15, 0x1F, CanProcID, null);
			} catch {}

			// The lock is cleared and true returned even if the send failed.
			m_DescriptorLocked = false;

			return true;
		}

		/// <summary>
		/// A write session opens by locking the node's descriptors.
		/// </summary>
		protected override bool BeginWriteSessionCmd(string clientID)
		{
			return LockDescriptor(true);
		}

		/// <summary>
		/// Closing the session sends the update and clears the lock.
		/// </summary>
		protected override bool EndWriteSessionCmd(string clientID)
		{
			return UpdateDescriptor();
		}

		public override bool WriteDescriptorCmd(bool permanent, ushort blockID, ushort entryID, object data)
		{
			// permanent is passed as isDescriptor; IDs are narrowed with unchecked casts, e.g.
			// entryID 0x105 becomes entry 0x05. The value's own runtime type picks the wire type.
			WriteDescriptor(permanent, (short)blockID, (byte)entryID, data.GetType(), data);
			return true;
		}

		/// <summary>The entry's value, of the type its type byte gives.</summary>
		public override object ReadDescriptorCmd(bool permanent, ushort blockID, ushort entryID)
		{
			byte[] data = (byte[])ReadDescriptor(permanent, (short)blockID, (byte)entryID, null);
			// The type byte at offset 3 of the raw answer selects the CLR type used to decode from
			// offset 4.
			return MTBTool.ConvertCan29Data(data, 4, new MTBCan29Descriptor(data).DataSystemType);
		}
		
		public override void InitFromXML		(	XmlNode node, MTBCtrlIdent toCompare	)
		{
			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.WriteLine("InitFromXML", "MTBCtrlCan29Device");
				Trace.Indent();
			}

			base.InitFromXML(node, toCompare);
			// Runs after the base call so it copies the node address that base configuration just
			// set.
			m_CanBIOSNodeAddress = m_CanNodeAddress;

			if (MTBConnectionCenter.MTBTraceSwitch.TraceVerbose)
			{
				Trace.Unindent();
			}
		}

		public override bool SendRead(string message, out string answer)
		{
			answer = "";
            object  data;
			try
			{
				// Convert hexstring to byte[]
				string[] strByteArr = message.Trim().Split(' ');
				byte[] byteArr = new Byte[strByteArr.Length];
                
				for (int i = 0; i < byteArr.Length; i++) 
				{
					byteArr[i] = Convert.ToByte(strByteArr[i], 16);
				}

				if (!m_CanPort.SendReadCan29(byteArr, out data, m_CanProcID, 0))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}

			try
			{
                byte[]  arr = (byte[])data;

				// Each byte becomes two uppercase hex digits plus a space, e.g. {0x1A, 0x0F} gives
				// "1A 0F " with a trailing space.
				StringBuilder secBuilder = new StringBuilder();                

				for (int i = 0; i < arr.Length; i++)
				{
					secBuilder.Append(arr[i].ToString("X2"));
					secBuilder.Append(" ");
				}

				answer = secBuilder.ToString();
			}
			catch
			{
				return false;
			}
            
            return true;
		}

		public override bool Send(string message)
		{
            bool	sendOK = false;
			// Convert hexstring to byte[]
			try
			{
				string[] strByteArr = message.Trim().Split(' ');
				byte[] byteArr = new Byte[strByteArr.Length];
                
				for (int i = 0; i < byteArr.Length; i++) 
				{
					byteArr[i] = Convert.ToByte(strByteArr[i], 16);
				}

				// Same hex parsing as SendRead; the result is whatever the port reports, with no
				// answer read.
				sendOK = m_CanPort.Send(byteArr, m_CanProcID);
			}
			catch
			{
				return false;
			}

			return sendOK;
		}

		public override string GetApplicationName()
		{
			// Cached only when the last answer gave a non-empty string, so an empty answer is
			// queried again on the next call.
			if (m_ApplicationName.Length > 0)
			{
				return m_ApplicationName;
			}

            object  data;

			if (!m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 9, "", out data, CanProcID, 0))
			{
                return "";
			}

            m_ApplicationName = MTBTool.ByteArrayToString((byte[])data);
            
			return m_ApplicationName;
		}

		public override string GetApplicationVersion()
		{
			if (m_ApplicationVersionString.Length > 0)
			{
				return m_ApplicationVersionString;
			}

            object  data;

			if (!m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 7, "", out data, CanProcID, 0))
			{
                return "";
			}

			try
			{
				m_ApplicationVersionString = MTBTool.ByteArrayToString((byte[])data);
			
				// Longer strings keep only their first six characters, e.g. an eight-character
				// string is cut to its first six.
				if (m_ApplicationVersionString.Length > 6)
				{
					m_ApplicationVersionString = m_ApplicationVersionString.Substring(0, 6);
				}

				return m_ApplicationVersionString;
			}
			catch
			{
				Trace.WriteLine("GetApplicationVersion() failed for " + Name);
				// On a conversion error "0.0" is cached, so later calls return it without querying
				// again.
				m_ApplicationVersionString = "0.0";
				return m_ApplicationVersionString;
			}

		}

		public override string GetApplicationDate()
		{
			if (m_ApplicationDateString.Length > 0)
			{
				return m_ApplicationDateString;
			}

            object  data;

			if (!m_CanPort.SendReadCan29Msg((short)CanNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 8, "", out data, CanProcID, 0))
			{
                return "";
			}
            
            m_ApplicationDateString = MTBTool.ByteArrayToString((byte[])data);
            
			return m_ApplicationDateString;
		}

		public override string GetBIOSName()
		{
			if (m_BiosName.Length > 0)
			{
				return m_BiosName;
			}

			object  data;

			// BIOS queries go to m_CanBIOSNodeAddress rather than CanNodeAddress.
			if (!m_CanPort.SendReadCan29Msg((short)m_CanBIOSNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 10, "", out data, CanProcID, 0))
			{
				return "";
			}

			m_BiosName = MTBTool.ByteArrayToString((byte[])data);

			return m_BiosName;
		}

		public override string GetBIOSVersion()
		{
			if (m_BiosVersionString.Length > 0)
			{
				return m_BiosVersionString;
			}

            object  data;

			if (!m_CanPort.SendReadCan29Msg((short)m_CanBIOSNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 5, "", out data, CanProcID, 0))
			{
                return "";
			}

			if	( data == null)
			{
				return "";
			}

			m_BiosVersionString = MTBTool.ByteArrayToString((byte[])data);

			return m_BiosVersionString;
		}

		public override string GetBIOSDate()
		{
			if (m_BiosDateString.Length > 0)
			{
				return m_BiosDateString;
			}

            object  data;

			if (!m_CanPort.SendReadCan29Msg((short)m_CanBIOSNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 6, "", out data, CanProcID, 0))
			{
                return "";
			}
            
            m_BiosDateString = MTBTool.ByteArrayToString((byte[])data);
            
			return m_BiosDateString;
		}

		public override string GetCPUType(Boolean subBus)
		{
			object  data;

			// Not cached: every call sends a request to the BIOS address.
			if (!m_CanPort.SendReadCan29Msg((short)m_CanBIOSNodeAddress, CAN_PSP_HACCESS, 0x18, 2, 4, "", out data, CanProcID, 0))
			{
				return "";
			}

			return MTBTool.ByteArrayToString((byte[])data);
		}
	}

	/// <summary>
	/// Holds one descriptor entry. Signed values share m_IntVal, unsigned values share m_UIntVal,
	/// and float and double share m_DoubleVal, while m_DataType records which one is current.
	/// </summary>
	public class MTBCan29Descriptor
	{
		private ushort m_ID;
		private byte m_Entry;
		private DescriptorDataType m_DataType;
		private string m_StringVal;
		private int m_IntVal;
		private uint m_UIntVal;
		private double m_DoubleVal;

		public enum DescriptorDataType : byte
		{
			NothingD = 0,
			StringD = 1,
			SByteD = 2,
			UByteD = 3,
			ShortD = 4,
			UShortD = 5,
			LongD = 6,
			ULongD = 7,
			FloatD = 16,
			DoubleD = 17,
			Description = 31
		};

		public MTBCan29Descriptor()
		{
			m_ID = 0;
			m_Entry = 0;
			m_DataType = DescriptorDataType.NothingD;
			m_StringVal = string.Empty;
			m_IntVal = 0;
			m_UIntVal = 0;
			m_DoubleVal = 0.0;
		}
		public MTBCan29Descriptor(byte[] descrData)
		{
			m_ID = MTBTool.ConvertCan29UShort(descrData, 0);
			m_Entry = descrData[2];
			m_DataType = (DescriptorDataType)descrData[3];
			// Only the field matching the type byte is filled; the others keep their defaults, and
			// NothingD, Description or an unknown byte leaves all value fields unset.
			SetData(m_DataType, descrData, 4);
		}

		private void SetData(DescriptorDataType dataType, byte[] data, int startIx)
		{
			switch (dataType)
			{
				case DescriptorDataType.StringD:
					m_StringVal = MTBTool.ConvertCan29String(data, startIx);
					break;
				case DescriptorDataType.SByteD:
					m_IntVal = (sbyte)data[startIx];
					break;
				case DescriptorDataType.UByteD:
					m_UIntVal = data[startIx];
					break;
				case DescriptorDataType.ShortD:
					m_IntVal = MTBTool.ConvertCan29Short(data, startIx);
					break;
				case DescriptorDataType.UShortD:
					m_UIntVal = MTBTool.ConvertCan29UShort(data, startIx);
					break;
				case DescriptorDataType.LongD:
					m_IntVal = MTBTool.ConvertCan29Long(data, startIx);
					break;
				case DescriptorDataType.ULongD:
					m_UIntVal = MTBTool.ConvertCan29ULong(data, startIx);
					break;
				case DescriptorDataType.FloatD:
					m_DoubleVal = MTBTool.ConvertCan29Float(data, startIx);
					break;
				case DescriptorDataType.DoubleD:
					m_DoubleVal = MTBTool.ConvertCan29Double(data, startIx);
					break;
			}
		}

		public string StringVal
		{
			get { return m_StringVal; }
			set { m_DataType = DescriptorDataType.StringD; m_StringVal = value;}
		}
		/// <summary>
		/// Getters cast the shared field without checking the type, e.g. IntVal 300 (0x12C) read as
		/// SByteVal gives 44 (0x2C).
		/// </summary>
		public sbyte SByteVal
		{
			get { return (sbyte)m_IntVal; }
			set { m_DataType = DescriptorDataType.SByteD; m_IntVal = value; }
		}
		public byte ByteVal
		{
			get { return (byte)m_UIntVal; }
			set { m_DataType = DescriptorDataType.UByteD; m_UIntVal = value; }
		}
		public short ShortVal
		{
			get { return (short)m_IntVal; }
			set { m_DataType = DescriptorDataType.ShortD; m_IntVal = value; }
		}
		public ushort UShortVal
		{
			get { return (ushort)m_UIntVal; }
			set { m_DataType = DescriptorDataType.UShortD; m_UIntVal = value; }
		}
		public int IntVal
		{
			get { return m_IntVal; }
			// Setters also switch m_DataType, so the last value assigned decides the type.
			set { m_DataType = DescriptorDataType.LongD; m_IntVal = value;}
		}
		public uint UIntVal
		{
			get { return m_UIntVal; }
			set { m_DataType = DescriptorDataType.ULongD; m_UIntVal = value; }
		}
		public float FloatVal
		{
			// The value is kept as double and narrowed to float when read.
			get { return (float)m_DoubleVal; }
			set { m_DataType = DescriptorDataType.FloatD; m_DoubleVal = value;}
		}
		public double DoubleVal
		{
			get { return m_DoubleVal; }
			set { m_DataType = DescriptorDataType.DoubleD; m_DoubleVal = value; }
		}

		public DescriptorDataType DataType
		{
			get { return m_DataType; }
			set { m_DataType = value; }
		}

		/// <summary>
		/// Description and unknown type bytes map to object through the default branch, the same as
		/// NothingD.
		/// </summary>
		public Type DataSystemType
		{
			get 
			{
				switch ( m_DataType)
				{
					case DescriptorDataType.NothingD:
						return typeof( object);
					case DescriptorDataType.StringD:
						return typeof( string);
					case DescriptorDataType.SByteD:
						return typeof( sbyte);
					case DescriptorDataType.UByteD:
						return typeof( byte);
					case DescriptorDataType.ShortD:
						return typeof( short);
					case DescriptorDataType.UShortD:
						return typeof( ushort);
					case DescriptorDataType.LongD:
						return typeof( int);
					case DescriptorDataType.ULongD:
						return typeof( uint);
					case DescriptorDataType.FloatD:
						return typeof( float);
					case DescriptorDataType.DoubleD:
						return typeof( double);
					default:
						return typeof( object);
				}
			}

			// Any type not listed, including object, becomes NothingD.
			set
			{
				if ( value == typeof( string))
				{
					m_DataType = DescriptorDataType.StringD;
				} 
				else if ( value == typeof( sbyte))
				{
					m_DataType = DescriptorDataType.SByteD;
				} 
				else if ( value == typeof( byte))
				{
					m_DataType = DescriptorDataType.UByteD;
				}
				else if ( value == typeof( short))
				{
					m_DataType = DescriptorDataType.ShortD;
				}
				else if ( value == typeof( ushort))
				{
					m_DataType = DescriptorDataType.UShortD;
				}
				else if ( value == typeof( int))
				{
					m_DataType = DescriptorDataType.LongD;
				}
				else if ( value == typeof( uint))
				{
					m_DataType = DescriptorDataType.ULongD;
				}
				else if ( value == typeof( float))
				{
					m_DataType = DescriptorDataType.FloatD;
				}
				else if ( value == typeof( double))
				{
					// A double type is stored as DoubleD.
					m_DataType = DescriptorDataType.DoubleD;
				}
				else m_DataType = DescriptorDataType.NothingD;
			}
		}
	}
}
