/*
 * Enums for bundle attributes and for open, access and share modes.
 */
using System;

namespace BundlesLibrary.Constants
{
	public enum BundleAttribute
	{
		Private,
		Public,
		System
	}

	public enum BundleOpenMode
	{
		CreateNew,
		OpenOrCreate,
		Open
	}

	/// <summary>
	/// Values equal those of FileAccess, so BundleModeExtensions casts directly.
	/// </summary>
	[Flags]
	public enum BundleAccessMode
	{
		Read = 1,
		Write = 2,
		ReadWrite = Read | Write
	}

	/// <summary>
	/// Same for FileShare: None 0, Read 1, Write 2, ReadWrite 3.
	/// </summary>
	[Flags]
	public enum BundleShareMode
	{
		None = 0,
		Read = 1,
		Write = 2,
		ReadWrite = Read | Write
	}
}
