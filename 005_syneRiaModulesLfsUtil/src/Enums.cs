/*
 * Named values describing a racing server: how race length is counted, rule and allowed-car bit
 * flags, server generation, and the track's layout and direction. Every enum here except
 * LfsRaceLengthMode and the two flag sets reserves 99 as Unknown, well above its real values.
 */
using System;

namespace syneRia.Modules.LfsUtil
{
	public enum LfsRaceLengthMode
	{
		ByLaps,
		ByTime
	}

	/// <summary>
	/// Members are distinct powers of two, so rules combine by bitwise OR, e.g. CanVote | Qualify |
	/// MustPit = 1 + 4 + 64 = 69; no member is zero, so an empty set shows as 0.
	/// </summary>
	[Flags]
	public enum LfsRules
	{
		CanVote = 1,
		CanSelect = 2,
		Qualify = 4,
		Private = 8,
		Modified = 16,
		MidRaceJoin = 32,
		MustPit = 64
	}

	/// <summary>
	/// The cars allowed on a server, one bit each as the server list carries them.
	/// </summary>
	[Flags]
	public enum LfsCars
	{
		XFG = 1,
		XRG = 2,
		XRT = 4,
		RB4 = 8,
		FXO = 16,
		LX4 = 32,
		LX6 = 64,
		MRT = 128,
		UF1 = 256,
		RAC = 512,
		FZ5 = 1024,
		FOX = 2048,
		XFR = 4096,
		UFR = 8192,
		FO8 = 16384,
		FXR = 32768,
		XRR = 65536,
		/// <summary>
		/// Eighteen bits from 2^0 to 2^17; all cars together sum to 262143, well inside an int.
		/// </summary>
		FZR = 131072
	}

	public enum LfsServerType
	{
		OldS1 = 0,
		NewS1 = 1,
		S2 = 2,
		Unknown = 99
	}

	public enum LfsTrack
	{
		Blackwood = 0,
		SouthCity = 1,
		FernBay = 2,
		Autocross = 3,
		KyotoRing = 4,
		Westhill = 5,
		Aston = 6,
		Unknown = 99
	}

	public enum LfsTrackConfiguration
	{
		Unknown = 99
	}

	/// <summary>
	/// 1 means Club here, SkidPad in Autocross and RallyX in Blackwood, so a layout number reads
	/// correctly only with its LfsTrack.
	/// </summary>
	public enum LfsTrackConfigurationAston
	{
		Cadet = 0,
		Club = 1,
		National = 2,
		Historic = 3,
		GrandPrix = 4,
		Unknown = 99
	}

	public enum LfsTrackConfigurationAutocross
	{
		Default = 0,
		SkidPad = 1,
		DragStrip = 2,
		DragStrip8Lane = 3,
		Unknown = 99
	}

	public enum LfsTrackConfigurationBlackwood
	{
		GP = 0,
		RallyX = 1,
		CarPark = 2,
		Unknown = 99
	}

	public enum LfsTrackConfigurationFernBay
	{
		Club = 0,
		Green = 1,
		Gold = 2,
		Black = 3,
		Unknown = 99
	}

	public enum LfsTrackConfigurationKyotoRing
	{
		Oval = 0,
		National = 1,
		Gp = 2,
		Unknown = 99
	}

	public enum LfsTrackConfigurationSouthCity
	{
		SouthCity_Classic = 0,
		SouthCity_Sprint1 = 1,
		SouthCity_Sprint2 = 2,
		SouthCity_Long = 3,
		SouthCity_TownCourse = 4,
		Unknown = 99
	}

	public enum LfsTrackConfigurationWesthill
	{
		International = 0,
		Unknown = 99
	}

	public enum LfsTrackDirection
	{
		Normal = 0,
		Reversed = 1,
		Unknown = 99
	}
}
