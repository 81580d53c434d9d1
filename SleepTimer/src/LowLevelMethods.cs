/*
 * Declares two flag enums of uint values describing how the session ends and the reason given for
 * it, with no logic of their own.
 */
using System;

namespace SleepTimer
{
	/// <summary>
	/// Members combine with OR, for example ShutDown | Force gives 0x05.
	/// </summary>
	[Flags]
	public enum ExitWindows : uint
	{
		/// <summary>
		/// LogOff is 0, so it means no other action bit is set, and HasFlag(LogOff) is true for
		/// every value.
		/// </summary>
		LogOff = 0x00,
		ShutDown = 0x01,
		Reboot = 0x02,
		PowerOff = 0x08,
		RestartApps = 0x40,
		Force = 0x04,
		ForceIfHung = 0x10,
	}

	/// <summary>
	/// A reason is built by OR-ing one Major value, one Minor value and optional flags:
	/// MajorApplication | MinorMaintenance | FlagPlanned gives 0x80040001.
	/// </summary>
	[Flags]
	public enum ShutdownReason : uint
	{
		None = 0,
		MajorApplication = 0x00040000,
		MajorHardware = 0x00010000,
		MajorLegacyApi = 0x00070000,
		MajorOperatingSystem = 0x00020000,
		/// <summary>
		/// MajorOther and MinorOther are both 0 and add nothing to a combination.
		/// </summary>
		MajorOther = 0x00000000,
		MajorPower = 0x00060000,
		MajorSoftware = 0x00030000,
		MajorSystem = 0x00050000,
		MinorBlueScreen = 0x0000000F,
		MinorCordUnplugged = 0x0000000b,
		MinorDisk = 0x00000007,
		MinorEnvironment = 0x0000000c,
		MinorHardwareDriver = 0x0000000d,
		MinorHotfix = 0x00000011,
		MinorHung = 0x00000005,
		MinorInstallation = 0x00000002,
		MinorMaintenance = 0x00000001,
		MinorMMC = 0x00000019,
		MinorNetworkConnectivity = 0x00000014,
		MinorNetworkCard = 0x00000009,
		MinorOther = 0x00000000,
		MinorOtherDriver = 0x0000000e,
		MinorPowerSupply = 0x0000000a,
		MinorProcessor = 0x00000008,
		MinorReconfig = 0x00000004,
		MinorSecurity = 0x00000013,
		MinorSecurityFix = 0x00000012,
		MinorSecurityFixUninstall = 0x00000018,
		MinorServicePack = 0x00000010,
		MinorServicePackUninstall = 0x00000016,
		MinorTermSrv = 0x00000020,
		MinorUnstable = 0x00000006,
		MinorUpgrade = 0x00000003,
		MinorWMI = 0x00000015,
		FlagUserDefined = 0x40000000,
		/// <summary>
		/// 0x80000000 sets the top bit, which fits only because the enum's base type is uint.
		/// </summary>
		FlagPlanned = 0x80000000,
	}
}
