/// <summary>
/// Three boost kinds with fixed values 0, 1 and 2, so integer casts stay stable.
/// </summary>
public enum BoostType
{
	FiveBallsBoost = 0,
	ColorBallBoost = 1,
	FireBallBoost = 2,
}
