// Stand-in for the LLCryptoLib library (not served by any registry): only the members that
// FolderCryptLib and LiteActivate call, doing the real work through System.Security.Cryptography.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace LLCryptoLib
{
    /// <summary>
    /// Progress callback: a count and an optional message.
    /// </summary>
    public delegate void CallbackPoint(int value, string message);

    [Serializable]
    public class LLCryptoLibException : Exception
    {
        public LLCryptoLibException(string message) : base(message) { }
        public LLCryptoLibException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace LLCryptoLib.Crypto
{
    /// <summary>
    /// A symmetric stream algorithm, known by its name.
    /// </summary>
    public interface IStreamAlgorithm
    {
    }

    internal sealed class NamedStreamAlgorithm : IStreamAlgorithm
    {
        private readonly string name;

        internal NamedStreamAlgorithm(string name)
        {
            this.name = name;
        }

        internal SymmetricAlgorithm CreateAlgorithm()
        {
            return SymmetricAlgorithm.Create(name);
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class StreamAlgorithmFactory
    {
        /// <summary>
        /// Creates the algorithm whose ToString() gave name, e.g. "AES" or "TripleDES".
        /// </summary>
        public static IStreamAlgorithm Create(string name)
        {
            SymmetricAlgorithm sa = String.IsNullOrEmpty(name) ? null : SymmetricAlgorithm.Create(name);
            if (sa == null)
            {
                throw new LLCryptoLibException("Unknown algorithm: " + name);
            }
            sa.Dispose();
            return new NamedStreamAlgorithm(name);
        }
    }

    /// <summary>
    /// Encrypts and decrypts whole files. The output starts with a random salt, from which the
    /// key and IV are derived together with the password, and a check value that tells a wrong
    /// password.
    /// </summary>
    public sealed class StreamCrypter
    {
        private const int SALT_LEN = 16;
        private const int CHECK_LEN = 8;
        private const int ITERATIONS = 10000;
        private readonly NamedStreamAlgorithm algorithm;
        private string password;

        public StreamCrypter(IStreamAlgorithm algorithm)
        {
            if (algorithm == null)
            {
                throw new ArgumentNullException("algorithm");
            }
            this.algorithm = (NamedStreamAlgorithm)algorithm;
        }

        public void GenerateKeys(string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                throw new LLCryptoLibException("Empty password.");
            }
            this.password = password;
        }

        public void EncryptDecrypt(string inPath, string outPath, bool encrypt, CallbackPoint cbp)
        {
            if (password == null)
            {
                throw new LLCryptoLibException("Keys not generated.");
            }
            try
            {
                using (SymmetricAlgorithm sa = algorithm.CreateAlgorithm())
                using (FileStream input = File.OpenRead(inPath))
                using (FileStream output = File.Create(outPath))
                {
                    byte[] header = new byte[SALT_LEN + CHECK_LEN];
                    if (encrypt)
                    {
                        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                        {
                            rng.GetBytes(header);
                        }
                    }
                    else if (input.Read(header, 0, header.Length) != header.Length)
                    {
                        throw new LLCryptoLibException("Not an encrypted file: " + inPath);
                    }
                    byte[] salt = new byte[SALT_LEN];
                    Array.Copy(header, salt, SALT_LEN);
                    using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, salt, ITERATIONS))
                    {
                        sa.Key = kdf.GetBytes(sa.KeySize / 8);
                        sa.IV = kdf.GetBytes(sa.BlockSize / 8);
                        byte[] check = kdf.GetBytes(CHECK_LEN);
                        if (encrypt)
                        {
                            Array.Copy(check, 0, header, SALT_LEN, CHECK_LEN);
                            output.Write(header, 0, header.Length);
                        }
                        else if (!check.SequenceEqual(header.Skip(SALT_LEN)))
                        {
                            throw new CryptographicException("Wrong password.");
                        }
                    }
                    ICryptoTransform transform = encrypt ? sa.CreateEncryptor() : sa.CreateDecryptor();
                    using (CryptoStream cs = new CryptoStream(output, transform, CryptoStreamMode.Write))
                    {
                        byte[] buffer = new byte[16384];
                        long done = 0;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            cs.Write(buffer, 0, read);
                            done += read;
                            if (cbp != null)
                            {
                                cbp((int)(done / 1024), null);
                            }
                        }
                    }
                }
            }
            catch (CryptographicException e)
            {
                File.Delete(outPath);
                throw new LLCryptoLibException("Wrong password or damaged file.", e);
            }
        }
    }
}

namespace LLCryptoLib.Shred
{
    public enum AvailableShred
    {
        NoShred,
        Forget,
        Ruthless
    }

    public interface IShredMethod
    {
        AvailableShred Id { get; }
        string Name { get; }
    }

    internal sealed class ShredMethod : IShredMethod
    {
        internal ShredMethod(AvailableShred id, string name, int passes)
        {
            Id = id;
            Name = name;
            Passes = passes;
        }

        public AvailableShred Id { get; private set; }
        public string Name { get; private set; }
        public int Passes { get; private set; }
    }

    public static class ShredMethods
    {
        public static IShredMethod Get(AvailableShred id)
        {
            switch (id)
            {
                case AvailableShred.Forget:
                    return new ShredMethod(id, "Forget (one pass of zeros)", 1);
                case AvailableShred.Ruthless:
                    return new ShredMethod(id, "Ruthless (seven random passes)", 7);
                default:
                    return new ShredMethod(AvailableShred.NoShred, "No shredding", 0);
            }
        }
    }

    /// <summary>
    /// Overwrites files before deleting them.
    /// </summary>
    public sealed class Shredder
    {
        private readonly Random random;

        public Shredder(Random random)
        {
            this.random = random;
        }

        /// <summary>
        /// Overwrites the file as the method says, then deletes it; clearReadOnly first removes the
        /// read-only attribute that would forbid both.
        /// </summary>
        public bool WipeFile(FileInfo file, IShredMethod method, bool clearReadOnly)
        {
            if (clearReadOnly && (file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                file.Attributes &= ~FileAttributes.ReadOnly;
            }
            long length = file.Length;
            byte[] buffer = new byte[4096];
            int passes = ((ShredMethod)method).Passes;
            for (int pass = 0; pass < passes; pass++)
            {
                using (FileStream fs = file.Open(FileMode.Open, FileAccess.Write))
                {
                    for (long written = 0; written < length; written += buffer.Length)
                    {
                        if (method.Id == AvailableShred.Ruthless)
                        {
                            random.NextBytes(buffer);
                        }
                        fs.Write(buffer, 0, (int)Math.Min(buffer.Length, length - written));
                    }
                    fs.Flush(true);
                }
            }
            file.Delete();
            return !File.Exists(file.FullName);
        }

        /// <summary>
        /// Renames the empty folder to a random name before deleting it, so its name is not left
        /// behind; returns the original name, or null when nothing was wiped.
        /// </summary>
        public string WipeEmptyDir(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                return null;
            }
            string original = dir.FullName;
            string renamed = Path.Combine(dir.Parent.FullName, random.Next().ToString("x8"));
            dir.MoveTo(renamed);
            Directory.Delete(renamed);
            return original;
        }
    }
}
