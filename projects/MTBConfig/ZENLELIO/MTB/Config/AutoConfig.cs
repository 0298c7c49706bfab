/*
 * Enums of descriptor IDs and node numbers, the parent/child interfaces a configurable hierarchy
 * exposes, and enums for motorization states and descriptor entry data formats. The declarations
 * hold no state and need no call order.
 */
using System.Windows.Forms;
using BelbeNia;
using ZENLELIO.MTB.Api;
using System;


namespace ZENLELIO.MTB.Config
{
	#region AurDescriptorIDs and AurNodes

	/// <summary>
	/// IDs fall into blocks of 0x100 above Root (Focus 0x1100, buttons 0x1300, Devices 0x1400,
	/// Reflector 0x1500), and members count up from their block's base.
	/// </summary>
	public enum AurDescriptorID
	{
		Root = 0x00001000,

		Focus = 0x00001100,
		LightManager = 0x00001200,
		BtnDefault = 0x00001300,
		BtnUser1 = 0x00001301,
		BtnUser2 = 0x00001302,

		BtnSelUpper = 0x00001310,
		BtnSelRear = 0x00001311,
		BtnSelLoadWork = 0x00001312,
		BtnSelCenter = 0x00001313,

		BtnNames = 0x00001320,

		Devices = 0x00001400,
		Nosepiece = 0x00001410,
		Tubelens = 0x00001430,
		Ports = 0x00001450,
		Condenser = 0x00001470,

		Reflector = 0x00001500,
		ReflectorMod1 = 0x00001501,
		ReflectorMod2 = 0x00001502,
		ReflectorMod3 = 0x00001503,
		ReflectorMod4 = 0x00001504,
		ReflectorMod5 = 0x00001505,
		ReflectorMod6 = 0x00001506,
		ReflectorMod7 = 0x00001507,
		ReflectorMod8 = 0x00001508,
		ReflectorMod9 = 0x00001509,
		/// <summary>
		/// ReflectorModN equals Reflector plus N, so ReflectorMod10 is 0x1500 + 10 = 0x150a.
		/// </summary>
		ReflectorMod10 = 0x0000150a,
	}

	public enum AurNode
	{
		Reflector = 1,
		Objective = 2,
		Focus = 15,
		PC1 = 16,
		PC2 = 17,
		Bios = 21,
		Gui = 24,
		Main = 25,
		LightController = 27,
		Keys = 28,
		RL_Shutter = 29,
		TL_Shutter = 30,
		RLTLSwitch = 31,
		FluoArc = 40,
		HalogenLamp = 41,
		RLRearport = 43,
		SafetyController = 45,
		ExtLampMirror = 50,
		CondenserFocus = 63,
		UniblitzShutter = 65,
		ExtFilter = 66,
	}

	#endregion

	#region Devices and enums

	public interface IHierarchy
	{
		Child[] children { get; }
		string myType { get; }
		int myChildId { get; set; }
		Child getChild(int childID);
		bool HasChildType(int childId, string type);
	}

	public interface IChild
	{
		string prefix { get; }
		string actualChild { get; set; }
		string defaultChild { get; }
		ChildType[] Types { get; }
		ChildType getChildType(string type);
		int childId { get; }
		string position { get; }
	}

	/// <summary>
	/// With NotPresent at 0, Manual, Encoded and Motorized take 1, 2 and 3, one higher than the
	/// same names in Can11Motorization.
	/// </summary>
	public enum Can29Motorization
	{
		Unknown = -1,
		NotPresent = 0,
		Manual,
		Encoded,
		Motorized,
	}

	public enum Can11Motorization
	{
		Unknown = -1,
		Manual = 0,
		Encoded = 1,
		Motorized = 2,
	}

	public enum Can29DescriptorEntryDataFormat
	{
		Nothing = 0,
		Text,
		Byte,
		UByte,
		Short,
		UShort,
		Long,
		ULong,
		/// <summary>
		/// Text through ULong take 1 to 7, and Float jumps to 16, so 8 to 15 name no member.
		/// </summary>
		Float = 16,
		Double,
	}

	#endregion
}
