/*
 * Operating system values, each tagged with a Description attribute that carries its name.
 */
using System;
using System.ComponentModel;

namespace Shared.Debug
{
	public enum OperatingSystem {
		[Description("Osx")]
		Osx,
		[Description("Windows")]
		Windows,
		[Description("Linux")]
		Linux
	}
}
