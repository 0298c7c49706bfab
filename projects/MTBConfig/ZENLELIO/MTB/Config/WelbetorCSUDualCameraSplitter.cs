using System;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Welbetor CSU22 DualCameraSplitter
	/// </summary>
	class WelbetorCSUDualCameraSplitter : IDualCameraSplitter
	{
		/// <summary>
		/// Gets the MTB internal type.
		/// </summary>
		/// <returns>String.MTB internal type.</returns>
		public string GetMTBType()
		{
			// Must match the Type attribute written by GetNewSplitter.
			return "WelbetorPortSwitchElement";
		}
		/// <summary>
		/// Sets the new dual camera splitter XML based on the name given by the user.
		/// </summary>
		/// <param name="newNodeName">The user defined name.</param>
		/// <returns>String. MTB internal node name.</returns>
		public string GetNewSplitter(string newNodeName)
		{
			// Unlike DualCameraSplitter, the parent is the plain ChangerElements path and there
			// are no ChildIdDependant entries. Successor1 leads to the left emission filter
			// changer and Successor2 to the top one.
			return @"<Node Name='User." + newNodeName + @"' Type='WelbetorPortSwitchElement' UserDefined='true' Version='2.0' DisplayName='" + newNodeName + @"'>" +
				@"<Configuration Parent='ChangerElements'>" +
				@"<Element Class='MTBCtrlColorBeamSplitter,MTBKernel' Name='User." + newNodeName + @"' DisplayName='" + newNodeName + @"'>" +
				@"<Successor1>MTBCSULeftEmissionFilterChanger</Successor1>" +
				@"<Successor2>MTBCSUTopEmissionFilterChanger</Successor2>" +
				@"</Element>" +
				@"</Configuration>" +
				@"<Icon>DichroicBeamSplitter</Icon>" +
				 @"</Node>";
		}
		/// <summary>
		/// Gets the name of the new dual camera splitter.
		/// </summary>
		/// <returns>Sting. The name of the new splitter.</returns>
		public string GetNewSplitterName()
		{
			// Uses its own resource key, so its default name differs from the plain splitter's.
			return MTBConfigResource.GetResString("NewCSUSplitter");
		}
	}
}
