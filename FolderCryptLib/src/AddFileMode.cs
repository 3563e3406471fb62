using System.IO;
using LLCryptoLib;

namespace FolderCryptLib
{
    /// <summary>
    /// Add File Mode
    /// </summary>
    public enum AddFileMode
    {
        COPY,
        MOVE,
        MOVEANDSHRED
    }
}
