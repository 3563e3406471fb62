/*
 * Builds every CryptFiler as a MetadataCryptFiler, passing the stored metadata setting and an
 * optional status-bar form, null when none is given.
 */
namespace FolderCryptLib
{
    public class CryptFilerFactory : Filer
    {
        public static CryptFiler CreateFiler(IFormWithStatusBar parent)
        {
            return CreateFilerPrivate(parent);
        }

        public static CryptFiler CreateFiler()
        {
            return CreateFilerPrivate(null);
        }

        private static CryptFiler CreateFilerPrivate(IFormWithStatusBar parent)
        {
            return new MetadataCryptFiler(Config.RegistryOptions.AreMetadataEnabled, parent);
        }
    }
}
