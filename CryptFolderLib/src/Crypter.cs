using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using CSCryptoLib;


namespace CryptFolderLib
{
	public class Crypter
	{
		#region Keys Wrapper class
		//Derivazioni da classe CSCryptoLib e altre per l'implementazione di Crypter
		private class KeyFactory : MetodoAvanzato
		{
			private short keySize;
			private short blockSize;

			public KeyFactory(SymmetricAlgorithm sa, short keyLen, short blockLen)
			{
				keySize = keyLen;
				blockSize = blockLen;

				CheckKeySizes(sa);
			}

			public void GenerateKeys(string password)
			{
				GenerateKey(password, keySize, blockSize);
			}

			public byte[] Key
			{
				get { return maKey; }
			}

			public byte[] Block
			{
				get { return maIV; }
			}

			public override string Code(string a)
			{
				return null;
			}

			public override string Decode(string b)
			{
				return null;
			}

			/// <summary>
			/// Verifica se l'algoritmo accetta le dimensioni di Key/Block indicate
			/// </summary>
			/// <param name="sa">Encryption method</param>
			private void CheckKeySizes(SymmetricAlgorithm sa)
			{
				bool keysOk = false;
				bool blockOk = false;
				short ksz = (short)(keySize * 8);
				short bsz = (short)(blockSize * 8);

				foreach (KeySizes ks in sa.LegalKeySizes)
				{
					if (ksz >= ks.MinSize && ksz <= ks.MaxSize)
					{
						keysOk = true;
						break;
					}
				}
				foreach (KeySizes ks in sa.LegalBlockSizes)
				{
					if (bsz >= ks.MinSize && bsz <= ks.MaxSize)
					{
						blockOk = true;
						break;
					}
				}

				if (! keysOk) throw new System.Exception("Key Size for choosen Algorithm not correct!");
				if (! blockOk) throw new System.Exception("Block Size for choosen Algorithm not correct!");
			}//fine CheckKeySizes
		}
		#endregion

		private const short CACHE_SIZE = 1024;      //size in bytes, reasonable value

		private KeyFactory keys;                    //keys used in encryption
		private SymmetricAlgorithm sa;              //algorithm instance for e/d
		private short keySize;                  //encryption key length
		private short blockSize;                //encryption block length

		/// <summary>
		/// Constructor with encryption algorithm
		/// </summary>
		/// <param name="algo"></param>
		public Crypter(IEncryptionAlgo algo)
		{
			SetEncryption(algo);
		}


		/// <summary>
		/// Generates keys for encryption
		/// </summary>
		/// <param name="password">String used to generate the keys</param>
		public void GenerateKeys(string password)
		{
			keys = new KeyFactory(sa, keySize, blockSize);
			keys.GenerateKeys(password);
		}

		/// <summary>
		/// Imposta le dimensioni delle chiavi e il metodo di criptazione
		/// </summary>
		/// <param name="ea">Encryption method</param>
		private void SetEncryption(IEncryptionAlgo ea)
		{
			keySize = ea.KeyLen;
			blockSize = ea.BlockLen;

			switch (ea.Method)
			{
				case EncryptionMethod.DES:
					sa = new DESCryptoServiceProvider();
					break;

				case EncryptionMethod.TRIPLEDES:
					sa = new TripleDESCryptoServiceProvider();
					sa.KeySize = ea.KeyLen * 8;
					sa.BlockSize = ea.BlockLen * 8;
					break;

				case EncryptionMethod.AES128:
					sa = new RijndaelManaged();
					break;

				case EncryptionMethod.AES192:
					sa = new RijndaelManaged();
					sa.BlockSize = 192;
					sa.KeySize = 192;
					break;

				case EncryptionMethod.AES256:
					sa = new RijndaelManaged();
					sa.BlockSize = 256;
					sa.KeySize = 256;
					break;

				default:
					sa = new DESCryptoServiceProvider();  //di default
					break;
			}//fine switch
		}

		public void EncryptData(string inName, string outName, bool isCrypting, CallBackPoint cbp)
		{
			if (keys == null || keys.Key.Length < 1 || keys.Block.Length < 1)
				throw new System.Exception("Keys not generated or null");

			FileStream inFile = new FileStream(inName, FileMode.Open, FileAccess.Read);
			FileStream outFile = new FileStream(outName, FileMode.OpenOrCreate, FileAccess.Write);

			//just in case file already existed with more data than we'll write
			outFile.SetLength(0);

			byte[] cache = new byte[CACHE_SIZE];
			int readBytes = 1;
			CryptoStream encStream;

			if (isCrypting)     //crypt data
			{
				long readLen = 0;
				long fLength = inFile.Length;

				// Create CryptoStream for writing 
				// and initialize it with our file stream
				encStream = new CryptoStream(outFile,
					sa.CreateEncryptor(keys.Key, keys.Block), CryptoStreamMode.Write);

				while (readLen < fLength)
				{
					//legge caratteri nella cache
					readBytes = inFile.Read(cache, 0, CACHE_SIZE);

					//inserisce nell'encStream 
					encStream.Write(cache, 0, readBytes);

					// update total and
					readLen += readBytes;

					//call & update progress meter
					if (cbp != null)
						cbp((int)(readLen / CACHE_SIZE));
				}

			}
			else     //decrypt data
			{
				// Create CryptoStream for reading 
				// and initialize it with our file stream
                encStream = new CryptoStream(inFile,
                    sa.CreateDecryptor(keys.Key, keys.Block), CryptoStreamMode.Read);

				long readLen = 0;
				//decrypt via buffers
				//until we get all file
				//check readBytes > 0
				while (readBytes > 0)
				{
					//write to cache until we get EOF from origin
					readBytes = encStream.Read(cache, 0, CACHE_SIZE);

					//put cache in output file
					outFile.Write(cache, 0, readBytes);

					// update total
					readLen += readBytes;

					// call & update progress meter
					if (cbp != null) cbp((int)(readLen / CACHE_SIZE));
				}
			}

			// close and release streams
			encStream.Close();
			outFile.Close();
			inFile.Close();
		}
	}//CLASS END
}//NAMESPACE END
