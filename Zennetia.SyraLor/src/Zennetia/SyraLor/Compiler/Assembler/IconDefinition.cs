namespace Zennetia.SyraLor.Compiler.Assembler
{
	/// <summary>
	/// An icon a style draws: its name, the anchor point as a fraction of its size, and flags.
	/// </summary>
	internal class IconDefinition
	{
		public string Name;
		public float AnchorX;
		public float AnchorY;
		public int Flags;
	}
}
