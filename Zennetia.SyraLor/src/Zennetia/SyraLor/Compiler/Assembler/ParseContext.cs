namespace Zennetia.SyraLor.Compiler.Assembler
{
	/// <summary>
	/// State the style parser carries while it reads a style.
	/// </summary>
	internal class ParseContext
	{
	}
}
