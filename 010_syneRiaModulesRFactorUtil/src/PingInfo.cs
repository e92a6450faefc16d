/*
 * PingInfo.cs:
 *
 * container class for ping info
 */
using System;

namespace syneRia.Modules.RFactorUtil {
				/// <summary>
				/// Keeps simple latency statistics fed one sample at a time through AddPing: the
				/// latest value, the lowest and highest ever seen, and a running integer average.
				/// Every statistic reads -1 until the first non-negative sample arrives, and
				/// negative samples are dropped without touching any state. AddPing does not set
				/// LatestPingTimeStamp; callers set it themselves.
				/// </summary>
				public class PingInfo {

								#region pingCount property
								private int _pingCount = 0;

								public int PingCount {
												get {
																return _pingCount;
												}
								}
								#endregion

								#region averagePing property
								private int _averagePing = -1;

								public int AveragePing {
												get {
																return _averagePing;
												}
								}
								#endregion

								#region maxPing property
								private int _maxPing = -1;

								public int MaximumPing {
												get {
																return _maxPing;
												}
								}
								#endregion

								#region minPing property
								private int _minPing = -1;

								public int MinimumPing {
												get {
																return _minPing;
												}
								}
								#endregion

								#region latestPing property
								private int _latestPing = -1;

								public int LatestPing {
												get {
																return _latestPing;
												}
								}
								#endregion

								#region latestPingTimeStamp property
								private DateTime _latestPingTimeStamp = DateTime.MinValue;

								public DateTime LatestPingTimeStamp {
												get {
																return _latestPingTimeStamp;
												}
												set {
																_latestPingTimeStamp = value;
												}
								}
								#endregion

								public PingInfo() {
								}

								public void AddPing(int ping) {
												if( ping >= 0) {
																_latestPing = ping;

																if( _pingCount == 0) {
																				_averagePing = ping;
																				_maxPing = ping;
																				_minPing = ping;
												} else {
																				if( ping > _maxPing)
																								_maxPing = ping;

																				if( ping < _minPing)
																								_minPing = ping;

																				// Integer running mean weighted by the capped count,
																				// with remainders truncated; e.g. count 5, average
																				// 100 and ping 160 give (500 + 160) / 6 = 110.
																				_averagePing = (_pingCount * _averagePing + ping) / (_pingCount + 1);
																}

																// Capping at 5 makes the average a moving mean where
																// each new sample weighs at least one sixth, so old
																// samples fade instead of fixing the value.
																if( _pingCount < 5)
																				_pingCount++;
												}
								}
				}
}
