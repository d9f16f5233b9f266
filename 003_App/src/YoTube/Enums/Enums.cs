/*
 * Declares a Quality enum whose members carry explicit, non-contiguous integer values.
 */
namespace YoTube.Enums
{
	public enum Quality
	{
		_Audio = 0,
		_360p = 1,
		_720p = 2,
		_144p = 11,
		_240p = 12,
		_480p = 13,
		_1440p = 14,
		_FullHD = 15,
		_4k = 16,
		_720p60 = 21,
		_FullHd60 = 22,
		_1440p60 = 23,
		None = 100
	}
}
