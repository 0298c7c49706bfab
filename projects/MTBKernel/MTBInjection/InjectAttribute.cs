using System;

namespace MTBInjection
{
	/// <summary>
	/// Marks the constructor a dependency-injection container uses; nothing in this project reads it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor)]
	public class InjectAttribute : Attribute
	{
	}
}
