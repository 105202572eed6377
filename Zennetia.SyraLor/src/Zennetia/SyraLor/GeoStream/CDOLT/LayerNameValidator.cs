namespace Zennetia.SyraLor.GeoStream.CDOLT
{
	/// <summary>
	/// Checks names of user layers: 1 to 64 letters, digits, spaces, '_' or '-', not starting or
	/// ending with a space. The name is used in file names, so nothing else is allowed.
	/// </summary>
	internal static class LayerNameValidator
	{
		internal const int MaxLength = 64;

		internal static bool IsLayerNameValid(string name, out string reason)
		{
			if (string.IsNullOrEmpty(name))
			{
				reason = "The layer name is empty.";
				return false;
			}
			if (name.Length > MaxLength)
			{
				reason = string.Format("The layer name is longer than {0} characters.", MaxLength);
				return false;
			}
			if (name[0] == ' ' || name[name.Length - 1] == ' ')
			{
				reason = "The layer name starts or ends with a space.";
				return false;
			}
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != ' ' && c != '_' && c != '-')
				{
					reason = string.Format("The layer name holds the character '{0}'; only letters, digits, spaces, '_' and '-' are allowed.", c);
					return false;
				}
			}
			reason = null;
			return true;
		}
	}
}
