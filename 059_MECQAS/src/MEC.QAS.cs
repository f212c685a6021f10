/*
 * Exposes one fixed GUID as a shared read-only value.
 */
using System;

namespace MEC.QAS
{
	public struct Services
	{
		/// <summary>
		/// Created once when the type initializes and cannot be reassigned.
		/// </summary>
		public static readonly Guid DirectoryService = new Guid("{7BA11811-860E-410b-9873-1855978758AF}");
	}
}
