namespace NativeInterop {
//-----------------------------------------------------------------------------------
// Token
//-----------------------------------------------------------------------------------
class Token {
	public int Kind;    // token kind
	public int Position;     // token position in the source text
	public int Length;  // token length
	public int Column;     // token column
	public int Line;    // token line
	public string Text;  // token value
	/// <summary>
	/// Next lets the scanner chain tokens; the parser here only reads them one at a time.
	/// </summary>
	public Token Next;  // Tokens are kept in linked list
}
}
