// Interfaces of the contract ZENLELIO.MTB.Api used by the stand-alone CAN29 parts (020).
using System;

namespace ZENLELIO.MTB.Api
{
	public interface IMTBShutter : IMTBChanger
	{
		bool Expose(int exposeTime, MTBCmdSetModes mode);
		bool Expose(int exposeTime, MTBCmdSetModes mode, int timeout);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode);
		bool Expose(string clientID, int exposeTime, MTBCmdSetModes mode, int timeout);
	}

	public interface IMTBFilterChanger : IMTBChanger
	{
	}
}
