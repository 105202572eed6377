/*
 * Delegate that receives pc, the para and heap arrays, and lineno, and returns an int.
 */
namespace NativeInterop
{
    [TypeNameAttribute("DebugCb")]
    internal delegate int ScriptStepCallback(int pc, int[] para, int[] heap, int lineno);
}
