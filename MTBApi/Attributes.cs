using System;

namespace ZENLELIO.MTB.Api
{
	/// <summary>Marks the parameter of a contract method that carries the calling client's ID.</summary>
	[AttributeUsage(AttributeTargets.Parameter)]
	public sealed class ClientIDAttribute : Attribute
	{
	}
}
