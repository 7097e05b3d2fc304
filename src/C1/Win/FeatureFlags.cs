/*
 * Eight internal values numbered zero to seven sequentially, so they are not bit masks.
 */
namespace C1.Win
{
	internal enum FeatureFlags
	{
		Flag0 = 0,
		Flag1 = 1,
		Flag2 = 2,
		Flag3 = 3,
		Flag4 = 4,
		Flag5 = 5,
		Flag6 = 6,
		Flag7 = 7
	}
}
