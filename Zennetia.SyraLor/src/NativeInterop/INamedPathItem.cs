/*
 * A named item with a validity flag that is assigned from a node of type T and a name.
 */
using Zennetia.SyraLor.Internal;

namespace NativeInterop
{
    internal interface INamedPathItem<T>
    {
        string Name { get; }

        bool IsValid { get; }
        void Assign(T treenode, string name);
    }
}
