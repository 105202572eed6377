/*
 * Contract that turns a NormToken into a list of token strings, a NormalizationIndex or a
 * per-character count map, and also gives a text description of the normalizer.
 */
namespace NativeInterop
{
    internal interface INormalizer
    {
        System.Collections.Generic.List<string> Tokenize(Zennetia.SyraLor.Normalization.NormToken token);
        
        Zennetia.SyraLor.Normalization.NormalizationIndex BuildIndex(Zennetia.SyraLor.Normalization.NormToken token);
        
        System.Collections.Generic.Dictionary<char, int> GetCharCounts(Zennetia.SyraLor.Normalization.NormToken token);
        
        string GetDescription();
    }
}
