namespace Zennetia.SyraLor.Repositories
{
    /// <summary>
    /// Defines an interface for classes that can rewrite SMB paths to convert them into the format
    /// that is necessary for the current platform.
    /// </summary>
    public interface ISmbPathRewriter
    {
        /// <summary>
        /// Rewrites a SMB path into the current platform's format.
        /// </summary>
        string Rewrite(string smbPath);
    }
}
