namespace CryptFolderLib
{
	/// <summary>
	/// Symbolic declaration of encryption methods
	/// </summary>
	public enum EncryptionMethod : int {DES,TRIPLEDES,AES128,AES192,AES256};

	/// <summary>
	/// Common base for encryption algorithm classes
	/// </summary>
	public interface IEncryptionAlgo
	{
        /// <summary>
        /// All <code>IEncryptionAlgo</code> classes must implement this method
        /// </summary>
		EncryptionMethod Method{get;}

        /// <summary>
        /// All <code>IEncryptionAlgo</code> classes must implement this method
        /// </summary>
		short BlockLen{get;}

        /// <summary>
        /// All <code>IEncryptionAlgo</code> classes must implement this method
        /// </summary>
		short KeyLen{get;}
	}

	//###########################################################################################
	//classi derivate
	//###########################################################################################

	/// <summary>
	/// Simple class for DES method
	/// </summary>
    public class EncryDES : IEncryptionAlgo
    {
        /// <summary>
        /// Both lengths are counted in bytes. An 8-byte key is the 64 bits named by ToString.
        /// </summary>
        private const short blocklen = 8;
        private const short keylen = 8;

        /// <summary>
        /// Returns the name for the encryption.
        /// </summary>
        public override string ToString()
        {
            return "DES (64bit)";
        }

        /// <summary>
        /// The key length as number of bytes
        /// </summary>
        public short KeyLen
        {
            get { return EncryDES.keylen; }
        }
        
        /// <summary>
        /// The block length as number of bytes
        /// </summary>
        public short BlockLen
        {
            get { return EncryDES.blocklen; }
        }

        /// <summary>
        /// The method identifier
        /// </summary>
        public EncryptionMethod Method
        {
            get { return EncryptionMethod.DES; }
        }
    }


	/// <summary>
	/// Simple class for Triple-DES method
	/// </summary>
    public class EncryTripleDES : IEncryptionAlgo
    {
        private const short blocklen = 8;
        /// <summary>
        /// A 16-byte key is 128 bits, the figure ToString reports. The block stays at 8 bytes, the
        /// same as DES.
        /// </summary>
        private const short keylen = 16;

        /// <summary>
        /// Returns the name for the encryption
        /// </summary>
        public override string ToString()
        {
            return "Triple DES (128bit)";
        }

        /// <summary>
        /// The key length as number of bytes
        /// </summary>
        public short KeyLen
        {
            get { return EncryTripleDES.keylen; }
        }
        
        /// <summary>
        /// The block length as number of bytes
        /// </summary>
        public short BlockLen
        {
            get { return EncryTripleDES.blocklen; }
        }

        /// <summary>
        /// The method identifier
        /// </summary>
        public EncryptionMethod Method
        {
            get { return EncryptionMethod.TRIPLEDES; }
        }
    }


	/// <summary>
	/// Simple class for AES-128 method
	/// </summary>
    public class EncryAES128 : IEncryptionAlgo
    {
        private const short blocklen = 16;
        /// <summary>
        /// A 16-byte key gives the 128 bits in the name returned by ToString.
        /// </summary>
        private const short keylen = 16;

        /// <summary>
        /// Returns the name for the encryption
        /// </summary>
        public override string ToString()
        {
            return "AES-Rijndael (128bit)";
        }

        /// <summary>
        /// The key length as number of bytes
        /// </summary>
        public short KeyLen
        {
            get { return EncryAES128.keylen; }
        }

        /// <summary>
        /// The block length as number of bytes
        /// </summary>
        public short BlockLen
        {
            get { return EncryAES128.blocklen; }
        }

        /// <summary>
        /// The method identifier
        /// </summary>
        public EncryptionMethod Method
        {
            get { return EncryptionMethod.AES128; }
        }
    }


	/// <summary>
	/// Simple class for AES-192 method
	/// </summary>
    public class EncryAES192 : IEncryptionAlgo
    {
        private const short blocklen = 24;
        /// <summary>
        /// A 24-byte key gives the 192 bits in the name returned by ToString.
        /// </summary>
        private const short keylen = 24;

        /// <summary>
        /// Returns the name for the encryption
        /// </summary>
        public override string ToString()
        {
            return "AES-Rijndael (192bit)";
        }

        /// <summary>
        /// The key length as number of bytes
        /// </summary>
        public short KeyLen
        {
            get { return EncryAES192.keylen; }
        }

        /// <summary>
        /// The block length as number of bytes
        /// </summary>
        public short BlockLen
        {
            get { return EncryAES192.blocklen; }
        }

        /// <summary>
        /// The method identifier
        /// </summary>
        public EncryptionMethod Method
        {
            get { return EncryptionMethod.AES192; }
        }
    }


	/// <summary>
	/// Simple class for AES-256 method
	/// </summary>
    public class EncryAES256 : IEncryptionAlgo
    {
        private const short blocklen = 32;
        /// <summary>
        /// A 32-byte key gives the 256 bits in the name returned by ToString.
        /// </summary>
        private const short keylen = 32;

        /// <summary>
        /// Returns the name for the encryption
        /// </summary>
        public override string ToString()
        {
            return "AES-Rijndael (256bit)";
        }

        /// <summary>
        /// The key length as number of bytes
        /// </summary>
        public short KeyLen
        {
            get { return EncryAES256.keylen; }
        }
        
        /// <summary>
        /// The block length as number of bytes
        /// </summary>
        public short BlockLen
        {
            get { return EncryAES256.blocklen; }
        }

        /// <summary>
        /// The method identifier
        /// </summary>
        public EncryptionMethod Method
        {
            get { return EncryptionMethod.AES256; }
        }
    }


	/// <summary>
	/// Wraps instanced classes
	/// </summary>
    public class EncryptionAlgos
    {
        public static EncryDES DES64
        {
            // Each read builds a new object, so two reads are never the same reference. Compare
            // algorithms by Method rather than by reference. The classes hold only constants, so
            // nothing is lost by not sharing an instance.
            get { return new EncryDES(); }
        }

        public static EncryTripleDES TripleDES
        {
            get { return new EncryTripleDES(); }
        }

        public static EncryAES128 AES128
        {
            get { return new EncryAES128(); }
        }

        public static EncryAES192 AES192
        {
            get { return new EncryAES192(); }
        }

        public static EncryAES256 AES256
        {
            get { return new EncryAES256(); }
        }

		/// <summary>
		/// Returns all available <code>IEncryptionAlgo</code> objects
		/// </summary>
        public static IEncryptionAlgo[] GetAlgos()
        {
            // The order follows the EncryptionMethod declaration, so the index of each entry
            // equals its (int)Method: DES is 0 and AES256 is 4. Adding an algorithm to the enum
            // needs a matching entry at the same position here, or that match breaks.
            IEncryptionAlgo[] retVal = new IEncryptionAlgo[]
            {
                new EncryDES(),
                new EncryTripleDES(),
                new EncryAES128(),
                new EncryAES192(),
                new EncryAES256()
            };

            // A new array and new objects are built on every call, so a caller may reorder or
            // overwrite the result without affecting any other caller.
            return retVal;
        }
    }
}
