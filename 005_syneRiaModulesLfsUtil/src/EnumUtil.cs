using System;
using System.Collections;

namespace syneRia.Modules.LfsUtil
{
	/// <summary>
	/// Util class for converting between enums and between enums and strings
	/// </summary>
	public class EnumUtil
	{
		/// <summary>
		/// Default string for track name if we're unable to parse the track number
		/// </summary>
		private static string trackUnknown = "Unknown";

		/// <summary>
		/// Default string for track direction if we're unable to parse the direction number
		/// </summary>
		private static string trackDirectionUnknown = "";

		/// <summary>
		/// Default string for track configuration if we're unable to parse the configuration number
		/// </summary>
		private static string configurationUnknown = "-";

		/// <summary>
		/// Default string for track type if we're unable to parse the servertype number
		/// </summary>
		private static string serverTypeUnknown = "Unknown";

		/// <summary>
		/// Converts the specified track into a readable string
		/// </summary>
		/// <param name="track"><see cref="LfsTrack"/></param>
		/// <returns>Readable string with track name</returns>
		public static string TrackToString(LfsTrack track)
		{
			switch(track)
			{
				case LfsTrack.Blackwood:
					return "Blackwood";
				case LfsTrack.SouthCity:
					return "South city";
				case LfsTrack.FernBay:
					return "Fern bay";
				case LfsTrack.Autocross:
					return "Autocross";
				case LfsTrack.KyotoRing:
					return "Kyoto ring";
				case LfsTrack.Westhill:
					return "Westhill";
				case LfsTrack.Aston:
					return "Aston";
				default:
					// This is returned for any value without a case, including LfsTrack.Unknown.
					return trackUnknown;
			}
		}

		/// <summary>
		/// Converts the specified direction into a readable string
		/// </summary>
		/// <param name="direction"><see cref="LfsTrackDirection"/></param>
		/// <returns>Readable string with direction</returns>
		public static string TrackDirectionToString(LfsTrackDirection direction)
		{
			switch(direction)
			{
				case LfsTrackDirection.Normal:
					return "Normal";
				case LfsTrackDirection.Reversed:
					return "Reversed";
				default:
					// An unrecognised direction yields an empty string, so callers can append it
					// without adding text.
					return trackDirectionUnknown;
			}
		}

		/// <summary>
		/// Converts the specified configuration into a readable string
		/// </summary>
		/// <param name="track">The track</param>
		/// <param name="configuration">The <see cref="LfsTrackConfiguration"/> for the specified track, specified as int</param>
		/// <returns>Readable string with configuration name</returns>
		public static string TrackConfigurationToString(LfsTrack track, int configuration)
		{
			// The same configuration number means a different layout on each track, so the track
			// picks which enum interprets it.
			switch(track)
			{
				case LfsTrack.Blackwood:
					// Casting the raw int performs no range check. Values outside the declared
					// members fall through to the default and yield configurationUnknown.
					switch((LfsTrackConfigurationBlackwood)configuration)
					{
						case LfsTrackConfigurationBlackwood.GP:
							return "GP";
						case LfsTrackConfigurationBlackwood.RallyX:
							return "RallyX";
						case LfsTrackConfigurationBlackwood.CarPark:
							return "Car park";
						default:
							return configurationUnknown;
					}
				case LfsTrack.SouthCity:
					switch((LfsTrackConfigurationSouthCity)configuration)
					{
						case LfsTrackConfigurationSouthCity.SouthCity_Classic:
							return "Classic";
						case LfsTrackConfigurationSouthCity.SouthCity_Sprint1:
							return "Sprint track 1";
						case LfsTrackConfigurationSouthCity.SouthCity_Sprint2:
							return "Sprint track 2";
						case LfsTrackConfigurationSouthCity.SouthCity_Long:
							return "Long";
						case LfsTrackConfigurationSouthCity.SouthCity_TownCourse:
							return "Town course";
						default:
							return configurationUnknown;
					}
				case LfsTrack.FernBay:
					switch((LfsTrackConfigurationFernBay)configuration)
					{
						case LfsTrackConfigurationFernBay.Green:
							return "Green";
						case LfsTrackConfigurationFernBay.Club:
							return "Club";
						case LfsTrackConfigurationFernBay.Black:
							return "Black";
						case LfsTrackConfigurationFernBay.Gold:
							return "Gold";
						default:
							return configurationUnknown;
					}
				case LfsTrack.Autocross:
					switch((LfsTrackConfigurationAutocross)configuration)
					{
						case LfsTrackConfigurationAutocross.SkidPad:
							return "Skid pad";
						case LfsTrackConfigurationAutocross.DragStrip:
							return "Drag strip";
						case LfsTrackConfigurationAutocross.DragStrip8Lane:
							return "8 lane drag strip";
						case LfsTrackConfigurationAutocross.Default:
							return "Default";
						default:
							return configurationUnknown;
					}
				case LfsTrack.KyotoRing:
					switch((LfsTrackConfigurationKyotoRing)configuration)
					{
						case LfsTrackConfigurationKyotoRing.Oval:
							return "Oval";
						case LfsTrackConfigurationKyotoRing.National:
							return "National";
						case LfsTrackConfigurationKyotoRing.Gp:
							return "GP";
						default:
							return configurationUnknown;
					}
				case LfsTrack.Westhill:
					switch((LfsTrackConfigurationWesthill)configuration)
					{
						case LfsTrackConfigurationWesthill.International:
							return "International";
						default:
							return configurationUnknown;
					}
				case LfsTrack.Aston:
					switch((LfsTrackConfigurationAston)configuration)
					{
						case LfsTrackConfigurationAston.Cadet:
							return "Cadet";
						case LfsTrackConfigurationAston.Club:
							return "Club";
						case LfsTrackConfigurationAston.GrandPrix:
							return "Grand prix";
						case LfsTrackConfigurationAston.Historic:
							return "Historic";
						case LfsTrackConfigurationAston.National:
							return "National";
						default:
							return configurationUnknown;
					}
				// An unrecognised track gives "-" whatever the configuration number is.
				default:
					return configurationUnknown;
			}
		}

		/// <summary>
		/// Converts the specified serverType into a readable string
		/// </summary>
		/// <param name="serverType"><see cref="LfsServerType"/></param>
		/// <returns>Readable string with server type</returns>
		public static string ServerTypeToString(LfsServerType serverType)
		{
			switch(serverType)
			{
				case LfsServerType.OldS1:
					return "S1 0.3";
				case LfsServerType.NewS1:
					return "S1 0.5";
				case LfsServerType.S2:
					return "S2";
				default:
					// Unknown and any out-of-range value both display as "Unknown".
					return serverTypeUnknown;
			}
		}

		/// <summary>
		/// Converts the specified cars into a shortened readable string
		/// </summary>
		/// <param name="cars"><see cref="LfsCars"/></param>
		/// <returns>Readable string with cars</returns>
		public static string CarsToString(LfsCars cars)
		{
			// The short names drive both the counts and the listing, so any car that
			// CarsToShortStrings does not check is ignored here.
			string[] carNames = CarsToShortStrings(cars);
			LfsCars[] possibleCarStates = (LfsCars[])Enum.GetValues(typeof(LfsCars));

			// All allowed
			if(carNames.Length == possibleCarStates.Length)
				return "All cars";
			
			// None allowed
			if(carNames.Length == 0)
				return "No cars";

			// Just few cars allowed
			if(carNames.Length <= Math.Ceiling((double)(possibleCarStates.Length/2)))
			{
				string allowedCars = "";

				// Add names of allowed cars
				for(int i = 0; i < carNames.Length; i++)
				{
					// Names are space-separated with no trailing space, in the order
					// CarsToShortStrings checks them.
					allowedCars += carNames[i] + (i == (carNames.Length - 1) ? "" : " ");
				}

				return allowedCars;
			}
			// Many cars allowed, easier to list the not allowed
			else
			{
				string notAllowedCars = "All - ";

				// This is the number of cars not allowed, derived from the allowed count rather
				// than counted again in the loop below.
				int extraSpaceCounter = possibleCarStates.Length - carNames.Length;

				// Add names of not allowed cars
				foreach(LfsCars car in possibleCarStates)
				{
					// A zero intersection means this enum value's bit is not set in the mask, so
					// the car is excluded.
					if((car & cars) == 0)
					{
						// The counter starts at the number of excluded cars and drops by one per
						// excluded car, so only the last name gets no trailing space. For example,
						// with three cars excluded the result is "All - A B C".
						notAllowedCars += CarsToShortStrings(car)[0] + ((extraSpaceCounter = extraSpaceCounter - 1) == 0 ? "" : " ");
					}
				}

				return notAllowedCars;
			}
		}

		/// <summary>
		/// Converts the allowed cars to a readable array of strings
		/// </summary>
		/// <param name="cars"><see cref="LfsCars"/></param>
		/// <returns>Array of strings of the names of the allowed cars</returns>
		public static string[] CarsToStrings(LfsCars cars)
		{
			// Each bit that is set adds one name. Order follows these checks, not bit order, and
			// unlisted bits are dropped silently.
			ArrayList carStringArray = new ArrayList();
			if(((int)cars & (int)LfsCars.FO8) > 0)	carStringArray.Add("Formula V8");
			if(((int)cars & (int)LfsCars.FOX) > 0)	carStringArray.Add("Formula XR");
			if(((int)cars & (int)LfsCars.FXO) > 0)	carStringArray.Add("FXO Turbo");
			if(((int)cars & (int)LfsCars.FXR) > 0)	carStringArray.Add("FXO GTR");
			if(((int)cars & (int)LfsCars.FZ5) > 0)	carStringArray.Add("FZ50");
			if(((int)cars & (int)LfsCars.FZR) > 0)	carStringArray.Add("FZ50 GTR");
			if(((int)cars & (int)LfsCars.LX4) > 0)	carStringArray.Add("LX4");
			if(((int)cars & (int)LfsCars.LX6) > 0)	carStringArray.Add("LX6");
			if(((int)cars & (int)LfsCars.MRT) > 0)	carStringArray.Add("MRT5");
			if(((int)cars & (int)LfsCars.RAC) > 0)	carStringArray.Add("RA");
			if(((int)cars & (int)LfsCars.RB4) > 0)	carStringArray.Add("RB4 GT");
			if(((int)cars & (int)LfsCars.UF1) > 0)	carStringArray.Add("UF 1000");
			if(((int)cars & (int)LfsCars.UFR) > 0)	carStringArray.Add("UF GTR");
			if(((int)cars & (int)LfsCars.XFG) > 0)	carStringArray.Add("XF GTI");
			if(((int)cars & (int)LfsCars.XFR) > 0)	carStringArray.Add("XF GTR");
			if(((int)cars & (int)LfsCars.XRG) > 0)	carStringArray.Add("XR GT");
			if(((int)cars & (int)LfsCars.XRR) > 0)	carStringArray.Add("XR GTR");
			if(((int)cars & (int)LfsCars.XRT) > 0)	carStringArray.Add("XR Turbo");
			return (string[])carStringArray.ToArray(typeof(string));
		}

		/// <summary>
		/// Converts the allowed cars to an array of short strings
		/// </summary>
		/// <param name="cars"><see cref="LfsCars"/></param>
		/// <returns>String array with car names in short format</returns>
		public static string[] CarsToShortStrings(LfsCars cars)
		{
			// This must test the same flags as CarsToStrings so that index positions line up
			// between the long and short name arrays.
			ArrayList carStringArray = new ArrayList();
			if(((int)cars & (int)LfsCars.FO8) > 0)	carStringArray.Add("FO8");
			if(((int)cars & (int)LfsCars.FOX) > 0)	carStringArray.Add("FOX");
			if(((int)cars & (int)LfsCars.FXO) > 0)	carStringArray.Add("FXO");
			if(((int)cars & (int)LfsCars.FXR) > 0)	carStringArray.Add("FXR");
			if(((int)cars & (int)LfsCars.FZ5) > 0)	carStringArray.Add("FZ5");
			if(((int)cars & (int)LfsCars.FZR) > 0)	carStringArray.Add("FZR");
			if(((int)cars & (int)LfsCars.LX4) > 0)	carStringArray.Add("LX4");
			if(((int)cars & (int)LfsCars.LX6) > 0)	carStringArray.Add("LX6");
			if(((int)cars & (int)LfsCars.MRT) > 0)	carStringArray.Add("MRT");
			if(((int)cars & (int)LfsCars.RAC) > 0)	carStringArray.Add("RAC");
			if(((int)cars & (int)LfsCars.RB4) > 0)	carStringArray.Add("RB4");
			if(((int)cars & (int)LfsCars.UF1) > 0)	carStringArray.Add("UF1");
			if(((int)cars & (int)LfsCars.UFR) > 0)	carStringArray.Add("UFR");
			if(((int)cars & (int)LfsCars.XFG) > 0)	carStringArray.Add("XFG");
			if(((int)cars & (int)LfsCars.XFR) > 0)	carStringArray.Add("XFR");
			if(((int)cars & (int)LfsCars.XRG) > 0)	carStringArray.Add("XRG");
			if(((int)cars & (int)LfsCars.XRR) > 0)	carStringArray.Add("XRR");
			if(((int)cars & (int)LfsCars.XRT) > 0)	carStringArray.Add("XRT");
			return (string[])carStringArray.ToArray(typeof(string));
		}

		/// <summary>
		/// Converts the rules bit masked int to an array of strings of the rules in place
		/// </summary>
		/// <param name="rules"><see cref="LfsRules"/></param>
		/// <returns>Array of strings of the rules in place</returns>
		public static string[] RulesToString(LfsRules rules)
		{
			// Only the listed rule bits are reported, and a zero mask returns an empty array.
			ArrayList rulesStrings = new ArrayList();
			if(((int)rules & (int)LfsRules.CanSelect) > 0)		rulesStrings.Add("Can select");
			if(((int)rules & (int)LfsRules.CanVote) > 0)		rulesStrings.Add("Can vote");
			if(((int)rules & (int)LfsRules.MidRaceJoin) > 0)	rulesStrings.Add("Mid race join");
			if(((int)rules & (int)LfsRules.Modified) > 0)			rulesStrings.Add("Modified");
			if(((int)rules & (int)LfsRules.MustPit) > 0)		rulesStrings.Add("Must pit");
			if(((int)rules & (int)LfsRules.Private) > 0)		rulesStrings.Add("Private");
			if(((int)rules & (int)LfsRules.Qualify) > 0)	rulesStrings.Add("Qualify");
			return (string[])rulesStrings.ToArray(typeof(string));
		}

		/// <summary>
		/// Converts the specified int value to <see cref="LfsServerType"/>. If the int value is not a known value, <see cref="LfsServerType.Unknown"/> will be returned.
		/// </summary>
		/// <param name="serverType">serverType to convert</param>
		/// <returns><see cref="LfsServerType"/> based on the specified serverType</returns>
		public static LfsServerType IntToLfsServerType(int serverType)
		{
			// The accepted range 0..2 must match the members handled in ServerTypeToString.
			// Anything else, including negatives, maps to Unknown.
			if(serverType >= 0 && serverType <= 2)
				return (LfsServerType)serverType;
			else
				return LfsServerType.Unknown;
		}

		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrack"/>. If the int value is not a known value, <see cref="LfsTrack.Unknown"/> will be returned.
		/// </summary>
		/// <param name="track">track to convert</param>
		/// <returns><see cref="LfsTrack"/> based on the specified track</returns>
		public static LfsTrack IntToLfsTrack(int track)
		{
			// The accepted range 0..6 covers the seven tracks switched on in TrackToString. Widen
			// it when a track is added.
			if(track >= 0 && track <= 6)
				return (LfsTrack)track;
			else
				return LfsTrack.Unknown;

		}

		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationBlackwood"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationBlackwood.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationBlackwood"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationBlackwood IntToLfsTrackConfigurationBlackwood(int configuration)
		{
			// The range 0..2 matches the three Blackwood layouts named in
			// TrackConfigurationToString.
			if(configuration >= 0 && configuration <= 2)
				return (LfsTrackConfigurationBlackwood)configuration;
			else
				return LfsTrackConfigurationBlackwood.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationSouthCity"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationSouthCity.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationSouthCity"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationSouthCity IntToLfsTrackConfigurationSouthCity(int configuration)
		{
			// The range 0..4 matches the five South City layouts.
			if(configuration >= 0 && configuration <= 4)
				return (LfsTrackConfigurationSouthCity) configuration;
			else
				return LfsTrackConfigurationSouthCity.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationFernBay"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationFernBay.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationFernBay"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationFernBay IntToLfsTrackConfigurationFernBay(int configuration)
		{
			// The range 0..3 matches the four Fern Bay layouts.
			if(configuration >= 0 && configuration <= 3)
				return (LfsTrackConfigurationFernBay) configuration;
			else
				return LfsTrackConfigurationFernBay.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationAutocross"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationAutocross.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationAutocross"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationAutocross IntToLfsTrackConfigurationAutocross(int configuration)
		{
			// The range 0..3 matches the four Autocross layouts.
			if(configuration >= 0 && configuration <= 3)
				return (LfsTrackConfigurationAutocross) configuration;
			else
				return LfsTrackConfigurationAutocross.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationKyotoRing"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationKyotoRing.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationKyotoRing"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationKyotoRing IntToLfsTrackConfigurationKyotoRing(int configuration)
		{
			// The range 0..2 matches the three Kyoto Ring layouts.
			if(configuration >= 0 && configuration <= 2)
				return (LfsTrackConfigurationKyotoRing) configuration;
			else
				return LfsTrackConfigurationKyotoRing.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationWesthill"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationWesthill.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationWesthill"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationWesthill IntToLfsTrackConfigurationWesthill(int configuration)
		{
			// Westhill has a single layout, so only 0 is accepted.
			if(configuration == 0)
				return (LfsTrackConfigurationWesthill) configuration;
			else
				return LfsTrackConfigurationWesthill.Unknown;
		}
		
		/// <summary>
		/// Converts the specified int value to <see cref="LfsTrackConfigurationAston"/>. If the int value is not a known value, <see cref="LfsTrackConfigurationAston.Unknown"/> will be returned.
		/// </summary>
		/// <param name="configuration">configuration to convert</param>
		/// <returns><see cref="LfsTrackConfigurationAston"/> based on the specified configuration</returns>
		public static LfsTrackConfigurationAston IntToLfsTrackConfigurationAston(int configuration)
		{
			// The range 0..4 matches the five Aston layouts.
			if(configuration >= 0 && configuration <= 4)
				return (LfsTrackConfigurationAston) configuration;
			else
				return LfsTrackConfigurationAston.Unknown;
		}

		/// <summary>
		/// Returns a type for a specified TrackConfiguration-enum.
		/// </summary>
		/// <param name="track"><see cref="LfsTrack"/></param>
		/// <returns>System.Type for the track&apos;s configuration enum.</returns>
		public static Type GetTrackConfigurationEnum(LfsTrack track)
		{
			// This must stay in step with the per-track switch in TrackConfigurationToString,
			// since both map a track to its layout enum.
			switch(track)
			{
				case LfsTrack.Aston:
					return typeof(LfsTrackConfigurationAston);
				case LfsTrack.Autocross:
					return typeof(LfsTrackConfigurationAutocross);
				case LfsTrack.Blackwood:
					return typeof(LfsTrackConfigurationBlackwood);
				case LfsTrack.FernBay:
					return typeof(LfsTrackConfigurationFernBay);
				case LfsTrack.KyotoRing:
					return typeof(LfsTrackConfigurationKyotoRing);
				case LfsTrack.SouthCity:
					return typeof(LfsTrackConfigurationSouthCity);
				case LfsTrack.Westhill:
					return typeof(LfsTrackConfigurationWesthill);
				default:
					// Tracks without a dedicated layout enum, including Unknown, get the general
					// LfsTrackConfiguration type.
					return typeof(LfsTrackConfiguration);
			}
		}
	}
}
