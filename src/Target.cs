/// <summary>
/// Each member has an explicit value, so reordering members keeps the numbers.
/// </summary>
public enum Target
{
	Top = 0,
	Cherry = 1,
}
