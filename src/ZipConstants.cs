/*
 * Collects shared constants: compression method codes, header sizes, the block size, an encryption
 * marker and the window title that Main uses to look for the tray icon.
 */
namespace CryptionTool
{
    internal sealed class ZipConstants
    {
        private ZipConstants()
        { }

        public const byte DEFLATE = 4;
        public const byte GZIP = 6;

        public const int FixedHeaderSize = 0x24;   // 36 bytes
        public const int SuperHeaderSize = 4;

        /// <summary>
        /// Block size for compress/decompress
        /// </summary>
        public const int COMPRESS_BLOCK_SIZE = 0x1000; // 4k = 4096

        public const string ENCRYPT_FLAG = "ENCRYPTEDBYHNS";

        public const string FORM_TITLE = "Dordavik Encryption";
    }
}
