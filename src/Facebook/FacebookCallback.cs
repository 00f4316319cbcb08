/*
 * Two callback delegate types: one with no arguments, and one taking a single T value.
 */
namespace Facebook
{
	public delegate void Callback ();

	public delegate void Callback<T> (T value);
}
