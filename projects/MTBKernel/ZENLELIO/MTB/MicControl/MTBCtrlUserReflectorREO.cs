/*
 * Holds a name that is set once by the constructor and exposed read-only.
 */
using System;

namespace ZENLELIO.MTB.MicControl
{
	/// <summary>
	/// Summary description for MTBCtrlUserReflectorREO.
	/// </summary>
	public class MTBCtrlUserReflectorREO
		: IGetREOReflectorEntries
	{
		string m_Name;

		public MTBCtrlUserReflectorREO(string name)
		{
			m_Name = name;
		}

		public String Name
		{
			get
			{
				return m_Name;
			}
		}

	}
}
