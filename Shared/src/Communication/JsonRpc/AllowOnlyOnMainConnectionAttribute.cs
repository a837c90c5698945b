using System;

namespace Shared.Communication.JsonRpc
{
	/// <summary>
	/// Marks a service method that a worker answers only when it serves the main connection.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class AllowOnlyOnMainConnectionAttribute : Attribute
	{
	}
}
