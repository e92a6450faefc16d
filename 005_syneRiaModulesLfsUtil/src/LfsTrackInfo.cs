/*
 * Read-only description of a track as a track value, a numeric configuration and a direction. It
 * is rendered to text through EnumUtil, and a factory builds it from raw numeric ids.
 */
namespace syneRia.Modules.LfsUtil
{
	public class LfsTrackInfo
	{
		private LfsTrack _track;
		private int _configuration;
		private LfsTrackDirection _direction;

		public LfsTrack Track
		{
			get { return _track; }
		}

		public int Configuration
		{
			get { return _configuration; }
		}

		public LfsTrackDirection Direction
		{
			get { return _direction; }
		}

		public LfsTrackInfo(LfsTrack track, int configuration, LfsTrackDirection direction)
		{
			_track = track;
			_configuration = configuration;
			_direction = direction;
		}

		public override string ToString()
		{
			// Joins the three parts with single spaces. The configuration text needs the track to
			// pick the matching naming.
			return EnumUtil.TrackToString(_track) + " " + EnumUtil.TrackConfigurationToString(_track, _configuration) + " " + EnumUtil.TrackDirectionToString(_direction);
		}

		/// <summary>
		/// The configuration id goes through the converter for that track and is stored as an int,
		/// so Configuration only has meaning together with Track. Any track outside the seven
		/// cases, including Unknown, yields Unknown, -1 and Unknown, and the given direction is
		/// discarded.
		/// </summary>
		public static LfsTrackInfo FromRawData(int trackId, int configurationId, LfsTrackDirection direction)
		{
			LfsTrack track = EnumUtil.IntToLfsTrack(trackId);

			switch (track)
			{
				case LfsTrack.Aston:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationAston(configurationId), direction);
				case LfsTrack.Autocross:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationAutocross(configurationId), direction);
				case LfsTrack.Blackwood:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationBlackwood(configurationId), direction);
				case LfsTrack.FernBay:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationFernBay(configurationId), direction);
				case LfsTrack.KyotoRing:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationKyotoRing(configurationId), direction);
				case LfsTrack.SouthCity:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationSouthCity(configurationId), direction);
				case LfsTrack.Westhill:
					return new LfsTrackInfo(track, (int)EnumUtil.IntToLfsTrackConfigurationWesthill(configurationId), direction);
				default:
					return new LfsTrackInfo(LfsTrack.Unknown, -1, LfsTrackDirection.Unknown);
			}
		}
	}
}
