// Stand-in for the CSCryptoLib library (not served by any registry): the key derivation base
// class that CryptFolderLib's Crypter builds on.
using System.Security.Cryptography;

namespace CSCryptoLib
{
    public abstract class MetodoAvanzato
    {
        private static readonly byte[] SALT = { 0x43, 0x53, 0x43, 0x72, 0x79, 0x70, 0x74, 0x6f, 0x4c, 0x69, 0x62, 0x2e };
        protected byte[] maKey;
        protected byte[] maIV;

        /// <summary>
        /// Derives a key of keyLen bytes and an IV of blockLen bytes from the password.
        /// </summary>
        protected void GenerateKey(string password, short keyLen, short blockLen)
        {
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(password, SALT, 10000))
            {
                maKey = kdf.GetBytes(keyLen);
                maIV = kdf.GetBytes(blockLen);
            }
        }

        public abstract string Code(string a);

        public abstract string Decode(string b);
    }
}
