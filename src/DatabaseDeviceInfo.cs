/*
 * Plain data holder for a device's name, version and protocol.
 */
using System;

namespace DatabaseHandler
{
	public class DatabaseDeviceInfo
	{
		public string Name { get; set; }
		public string Version { get; set; }
		public string Protocol { get; set; }
	}
}
