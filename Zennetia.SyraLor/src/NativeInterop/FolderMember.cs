using System;

namespace NativeInterop
{
    /// <summary>
    /// An entry of a data folder of the server's repository configuration: a data set defined in
    /// the folder itself (Local) or a reference to one defined elsewhere (Reference). Two entries
    /// are equal when name and kind are.
    /// </summary>
    internal sealed class FolderMember : IEquatable<FolderMember>
    {
        internal enum MemberKind
        {
            Local,
            Reference,
        }

        internal FolderMember(string name, MemberKind type)
        {
            Name = name;
            Type = type;
        }

        internal string Name { get; private set; }

        internal MemberKind Type { get; private set; }

        public bool Equals(FolderMember other)
        {
            return other != null && Type == other.Type && string.Equals(Name, other.Name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FolderMember);
        }

        public override int GetHashCode()
        {
            return (Name == null ? 0 : Name.GetHashCode()) ^ (int)Type;
        }

        public override string ToString()
        {
            return Type + ":" + Name;
        }
    }
}
