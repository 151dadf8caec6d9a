using System;
using System.Security;
using System.Runtime.InteropServices;

namespace NationalInstruments.VeriStand.Internal
{
	/// <summary>
	/// Valid return codes for the activation API call.
	/// </summary>
	internal enum LicenseStatus
	{
		/// <summary>
		/// Numeric values must match the codes returned by the activation call. Zero is the failure
		/// value.
		/// </summary>
		Failure = 0,
		ActivatedSuccess = 1,
		DemoSuccess = 2,
		FullDemoSuccess = 3
	}

	internal enum LicenseType
	{
		VeriStandSystemExplorer = 0,
		VeriStandCore = 1
	}

	[SuppressUnmanagedCodeSecurity]
	internal static class SafeNativeMethods
    {
		/// <summary>
		/// Compares strings in natural order, so runs of digits compare as numbers and "a2" sorts
		/// before "a10". It returns a negative, zero or positive value.
		/// </summary>
		[DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
		public static extern int StrCmpLogicalW(string psz1, string psz2);
	}

	/// <summary>
	/// Values are single bits so folders can be combined. None (0) means no special folder.
	/// </summary>
	[Flags]
	public enum SpecialDirectories
	{
		None = 0,

		// Specified folder (named) is a common folder in the user's Documents space
		Documents = 1,
		// Specified folder (named) is in the CSIDL_APPDATA folder for the user
		AppData = 2,
		// Specified folder (named) is the VeriStand Settings folder in the user's
		// CSIDL_APPDATA folder
		VeriStand = 4,

		// Multiple Options
		All = Documents | AppData | VeriStand
	}
}
