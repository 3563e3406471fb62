/*
 * Contract for a form that supplies a decryption message and displays status text.
 */
using System;

namespace FolderCryptLib
{
    public interface IFormWithStatusBar
    {
        String DecryptionMessage { get; }
        void PrintStatus(string message);
    }
}
