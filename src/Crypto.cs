/*
 * Encrypts or decrypts whole files and byte buffers with a symmetric cipher. The AES wrappers
 * create the algorithm, pass it to the generic file or buffer method, and dispose it afterwards.
 * Each file method opens its streams and hands them to a private Encrypt or Decrypt, which pipes
 * the whole input through a CryptoStream that writes onto the output. The byte[] passed as
 * password is used directly as the cipher key alongside the IV, so for AES it must be 16, 24 or 32
 * bytes and the IV 16 bytes, or creating the transform throws.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Carbon.Core.IO;

namespace Carbon.Core
{
    public static class Crypto
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Encrypt( ref SymmetricAlgorithm cryptoAlgorithm, 
                                     Stream input, Stream output, byte[] password, byte[] initVector )
        {
            // The transform sits between the copy and the output: bytes copied in are encrypted
            // block by block and written to the output stream.
            var cryptoStream = new CryptoStream( output, cryptoAlgorithm.CreateEncryptor( password, initVector ), CryptoStreamMode.Write );
            input.CopyTo( cryptoStream );
            // Close writes the final padded block, so without it the last partial block would be
            // missing from the output; it also closes the output stream it wraps.
            cryptoStream.Close();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void EncryptFile( ref SymmetricAlgorithm cryptoAlgorithm,
                                        string inputFile, string outputFile, byte[] password, byte[] initVector )
        {
            FileInfo inputInfo = new FileInfo( inputFile );
            FileInfo outputInfo = new FileInfo( outputFile );

            // Create makes a new output file or truncates an existing one, so an exception partway
            // through leaves a partial output file behind.
            using ( FileStream inputStream = inputInfo.OpenRead() )
            using ( FileStream outputStream = outputInfo.Create() )
            {
                Encrypt( ref cryptoAlgorithm, inputStream, outputStream, password, initVector );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void EncryptFileAES( string inputFile, string outputFile, byte[] password, byte[] initVector )
        {
            // Aes.Create uses the default CBC mode with PKCS7 padding, so the result has to be
            // read back with the same defaults, as the Decrypt*AES methods do.
            SymmetricAlgorithm cryptoAlgorithm = Aes.Create();
            using ( cryptoAlgorithm )
            {
                EncryptFile( ref cryptoAlgorithm, inputFile, outputFile, password, initVector );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Decrypt( ref SymmetricAlgorithm cryptoAlgorithm,
                                     Stream input, Stream output, byte[] password, byte[] initVector )
        {
            var cryptoStream = new CryptoStream( output, cryptoAlgorithm.CreateDecryptor( password, initVector ), CryptoStreamMode.Write );
            input.CopyTo( cryptoStream );
            // Close checks and strips the padding of the final block, so a wrong key or IV, or
            // truncated input, usually surfaces here as a CryptographicException.
            cryptoStream.Close();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void DecryptFile( ref SymmetricAlgorithm cryptoAlgorithm, 
                                        string inputFile, string outputFile, byte[] password, byte[] initVector )
        {
            FileInfo inputInfo = new FileInfo( inputFile );
            FileInfo outputInfo = new FileInfo( outputFile );

            using ( FileStream inputStream = inputInfo.OpenRead() )
            using ( FileStream outputStream = outputInfo.Create() )
            {
                Decrypt( ref cryptoAlgorithm, inputStream, outputStream, password, initVector );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static void DecryptFileAES( string inputFile, string outputFile, byte[] password, byte[] initVector )
        {
            SymmetricAlgorithm cryptoAlgorithm = Aes.Create();
            using ( cryptoAlgorithm )
            {
                DecryptFile( ref cryptoAlgorithm, inputFile, outputFile, password, initVector );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static byte[] DecryptFile( ref SymmetricAlgorithm cryptoAlgorithm,
                                          string inputFile, byte[] password, byte[] initVector )
        {
            FileInfo inputInfo = new FileInfo( inputFile );
            
            using ( FileStream inputStream = inputInfo.OpenRead() )
            {
                // Decrypt closes this MemoryStream together with the CryptoStream, but ToArray
                // still returns the contents of a closed MemoryStream, so the bytes can be read
                // afterwards.
                MemoryStream outputStream = new MemoryStream();
                Decrypt( ref cryptoAlgorithm, inputStream, outputStream, password, initVector );
                return outputStream.ToArray();
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static byte[] DecryptFileAES( string inputFile, byte[] password, byte[] initVector )
        {
            SymmetricAlgorithm cryptoAlgorithm = Aes.Create();
            using ( cryptoAlgorithm )
            {
                return DecryptFile( ref cryptoAlgorithm, inputFile, password, initVector );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static byte[] DecryptBuffer( ref SymmetricAlgorithm cryptoAlgorithm,
                                            byte[] encryptedBuffer, byte[] password, byte[] initVector )
        {
            // The buffer overload decrypts entirely in memory; the returned array is the plaintext
            // without padding, so it is shorter than encryptedBuffer.
            using ( MemoryStream inputStream = new MemoryStream( encryptedBuffer ) )
            {
                MemoryStream outputStream = new MemoryStream();
                Decrypt( ref cryptoAlgorithm, inputStream, outputStream, password, initVector );
                return outputStream.ToArray();
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static byte[] DecryptBufferAES( byte[] encryptedBuffer, byte[] password, byte[] initVector )
        {
            SymmetricAlgorithm cryptoAlgorithm = Aes.Create();
            using ( cryptoAlgorithm )
            {
                return DecryptBuffer( ref cryptoAlgorithm, encryptedBuffer, password, initVector );
            }
        }
    }
}
