namespace Zennetia.UI
{
	/// <summary>
	/// Used by input classes to decide on what kind of data is being entered
	/// </summary>
	public enum KeyboardType
	{
		/// <summary>
		/// Selects which kind of input is expected.
		/// </summary>
		Alpha,
		AlphaNumeric,
		Numeric
	}
}
