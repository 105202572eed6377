/*
 * Attribute for a struct that records a header file name, a struct name, an optional C name, a
 * packing value and a list of native namespaces. Each shorter constructor chains, directly or
 * through another, to the five-argument one. Omitted values are filled with an empty cName, a pack
 * of 0 and an empty namespace array; for example (header, name, 4) yields cName "" and no
 * namespaces.
 */
namespace Zennetia.SyraLor.Internal
{
    [Unobfuscated]
    [System.AttributeUsage(System.AttributeTargets.Struct)]
    class MakeNativeStruct : System.Attribute
    {
        public string headerName;
        public string structName;
        public string cName;
        public int pack;
        public string[] nativeNamespaces;

        public MakeNativeStruct(string headerName, string structName)
            : this(headerName, structName, "", 0)
        {
        }

        public MakeNativeStruct(string headerName, string structName, string cName)
            : this(headerName, structName, cName, 0)
        {
        }
        
        public MakeNativeStruct(string headerName, string structName, int pack)
            : this(headerName, structName, "", pack)
        {
        }

        public MakeNativeStruct(string headerName, string structName, string[] nativeNamespaces, int pack)
            : this(headerName, structName, nativeNamespaces, pack, "")
        {
        }

        public MakeNativeStruct(string headerName, string structName, string cName, int pack)
            : this(headerName, structName, new string[] { }, pack, cName)
        {
        }

        /// <summary>
        /// Every other constructor ends up here, so this is the only place the fields are assigned.
        /// </summary>
        public MakeNativeStruct(string headerName, string structName, string[] nativeNamespaces, int pack, string cName)
        {
            this.headerName = headerName;
            this.structName = structName;
            this.pack = pack;
            this.cName = cName;
            this.nativeNamespaces = nativeNamespaces;
        }
    }
}
