/*
 * CPU architecture values, each tagged with a Description attribute that holds its display name.
 */
using System.ComponentModel;

namespace Shared.Debug
{
	public enum ArchitectureType {
		[Description("X86")]
		X86,
		[Description("X64")]
		X64
	}
}
