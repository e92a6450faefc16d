/*
 * EnumUtil.cs:
 *
 * helper class for generating user readable string values of rfactor enums.
 */

namespace syneRia.Modules.RFactorUtil {
				public class EnumUtil {
								/// <summary>
								/// Any value other than the four named sessions, including Unknown,
								/// gives "-".
								/// </summary>
								public static string GetShortSessionString(RFactorSession session) {
												switch( session) {
																case RFactorSession.Practice: return "P";
																case RFactorSession.Qualify: return "Q";
																case RFactorSession.Warmup: return "W";
																case RFactorSession.Race: return "R";
																default: return "-";
												}
								}
				}
}
