using System;

namespace ZENLELIO.MTB.Config
{
	/// <summary>
	/// Class X50 CameraSplitter (DCBeamSplitter)
	/// </summary>
	class DualCameraSplitter : IDualCameraSplitter
	{
		/// <summary>
		/// Gets the MTB internal type.
		/// </summary>
		/// <returns>String.MTB internal type.</returns>
		public string GetMTBType()
		{
			// Must match the Type attribute written by GetNewSplitter, so change the two together.
			return "DoubleCameraSplitter";
		}
		/// <summary>
		/// Sets the new dual camera splitter XML based on the name given by the user.
		/// </summary>
		/// <param name="newNodeName">The user defined name.</param>
		/// <returns>String. MTB internal node name.</returns>
		public string GetNewSplitter(string newNodeName)
		{
			// The user name goes into both Name, with the "User." prefix, and DisplayName, on the
			// node and on its element, so both share one internal name. Successor1 is the straight
			// camera port and Successor2 the deflected one. Both ChildIdDependant entries, 10163
			// and 10164, list the same back and top adapters.
			return @"<Node Name='User." + newNodeName + @"' Type='DoubleCameraSplitter' DisplayName='" + newNodeName +
				@"' UserDefined='true' Version='2.0' AutoConfigID='dichroitic'>" +
					@"<Configuration Parent='../Component[@MyChildId=999]/ChangerElements|.//ChangerElements'>" +
					@"<Element Class='MTBCtrlColorBeamSplitter,MTBKernel' Name='User." + newNodeName + @"' DisplayName='" + newNodeName + @"'>" +
						@"<Successor1>MTBCameraPortStraight</Successor1>" +
						@"<Successor2>MTBCameraPortDeflected</Successor2>" +
					@"</Element>" +
					@"</Configuration>" +
					@"<Icon>Reflector</Icon>" +
					@"<ChildIdDependant Id='10163' Parent='.'>" +
						@"<Successor1>MTBCameraAdapter_MTB2TVCamerasChanger_Back</Successor1>" +
						@"<Successor2>MTBCameraAdapter_MTB2TVCamerasChanger_Top</Successor2>" +
					@"</ChildIdDependant>" +
					@"<ChildIdDependant Id='10164' Parent='.'>" +
						@"<Successor1>MTBCameraAdapter_MTB2TVCamerasChanger_Back</Successor1>" +
						@"<Successor2>MTBCameraAdapter_MTB2TVCamerasChanger_Top</Successor2>" +
					@"</ChildIdDependant>" +
				@"</Node>";
		}
		/// <summary>
		/// Gets the name of the new dual camera splitter.
		/// </summary>
		/// <returns>Sting. The name of the new splitter.</returns>
		public string GetNewSplitterName()
		{
			// The default name comes from the resource key "NewSplitter".
			return MTBConfigResource.GetResString("NewSplitter");
		}
	}
}
