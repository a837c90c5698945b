/*
 * Supplies the application's version as an ApplicationVersion value.
 */
using System;

namespace Shared.Utility.Version
{
	public interface IAppVersionFetcher
	{
		ApplicationVersion Version();
	}
}
