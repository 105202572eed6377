/*
 * Holds a phrase with its type string and an untyped context object.
 */
namespace Zennetia.SyraLor.Internationalization
{
    public struct PhraseReference
    {
        public string Type;
        public string Phrase;
        public object Context;
    }
}
