/*
 * Encrypts and decrypts byte arrays and strings with AES, using a key and IV the caller passes in.
 * Each static method creates and disposes its own algorithm object, so calls share no state. Text
 * and byte input encrypted with zero padding go back through the string decryptor, and unpadded
 * encryption goes back through the byte decryptor. Zero padding rounds output up to whole 16-byte
 * blocks and is not stripped on decryption, so trailing zero bytes survive a round trip. The
 * instance built by the factory holds its own algorithm object, separate from the static methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;


namespace DecoderLibrary
{
    public class AesClass{


        /// <summary>
        /// The constructor is private, so code outside the class can only get an instance through
        /// this factory. Each call builds a new instance with its own Aes object from Aes.Create.
        /// </summary>
        static public AesClass createAesClass()
        {
            return new AesClass();
        }

        public Byte[] sIV;
        /// <summary>
        /// Created in the constructor with library defaults. No method in this class changes its
        /// settings.
        /// </summary>
        public Aes aes;

        private AesClass()
        {
            aes=Aes.Create();
        }

        /// <summary>
        /// Encrypts the UTF-8 form of plainText. An empty string throws ArgumentNullException, just
        /// as null does. Key must be 16, 24 or 32 bytes and IV must be 16 bytes, or assigning them
        /// throws CryptographicException. Example: "abc" is 3 bytes, zero-padded to one 16-byte
        /// block, so 16 bytes come back.
        /// </summary>
        static public byte[] EncryptStringToBytes_Aes(String plainText,Byte[] Key,Byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }
            byte[] array;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                // Assigning Key below resets KeySize to the key's real length, so a 32-byte key
                // still runs with a 256-bit key despite this line.
                aesAlg.KeySize = 128;
                aesAlg.BlockSize = 128;
                // Zero padding fills the last block with zero bytes. These cannot be told apart
                // from plaintext that ends in zeros, so decryption leaves them in place.
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // The cipher mode is left at the library default, CBC.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    // Disposing the writer also closes cryptoStream, which writes the final padded
                    // block into ms. Reading ms before this block ends would miss that block.
                    using (StreamWriter writer = new StreamWriter(cryptoStream))
                    {
                        writer.Write(plainText);
                        
                    }
                    // MemoryStream.ToArray still works after the stream has been closed, so the
                    // full ciphertext can be read here.
                    array = ms.ToArray();
                }
            }
            


            // Return the encrypted bytes from the memory stream.
            return array;

        }
        /// <summary>
        /// Byte version of the same encryption, with the same argument rules. The bytes go straight
        /// to the crypto stream with no text encoding. Example: 20 input bytes make one full block
        /// plus 4 bytes padded with 12 zeros, so 32 bytes come back.
        /// </summary>
        static public byte[] EncryptStringToBytes_Aes(Byte[] plainText, Byte[] Key, Byte[] IV)
        {
            // Check arguments.
            if (plainText == null || plainText.Length <= 0)
            {
                throw new ArgumentNullException("plainText");
            }
            if (Key == null || Key.Length == 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length == 0)
            {
                throw new ArgumentNullException("IV");
            }
            byte[] array;

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.KeySize = 128;
                aesAlg.BlockSize = 128;
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                MemoryStream ms = new MemoryStream();
                using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainText, 0, plainText.Length);
                    // Needed because ms is read while cryptoStream is still open. Without this
                    // call the last block stays inside the stream and is left out of the result.
                    cryptoStream.FlushFinalBlock();
                    array = ms.ToArray();
                }
            }



            // Return the encrypted bytes from the memory stream.
            return array;

        }

        /// <summary>
        /// Encrypts with no padding, so ENC's length must be a multiple of 16 or closing the stream
        /// throws CryptographicException. The output is the same length as the input. No arguments
        /// are checked; the key and IV go straight to CreateEncryptor.
        /// </summary>
        static public Byte[] Encrypt(Byte[] ENC, Byte[] AES_KEY, Byte[] AES_IV)// метод пользуется для шифрования пакета запроса счетчика
        {
          
            using (Rijndael Aes = Rijndael.Create())
            {
                Aes.KeySize = 128;
                Aes.BlockSize = 128;
                Aes.Padding =System.Security.Cryptography.PaddingMode.None;

                MemoryStream enc = new MemoryStream();
                CryptoStream cs = new CryptoStream(enc, Aes.CreateEncryptor(AES_KEY, AES_IV), CryptoStreamMode.Write);
                cs.Write(ENC, 0, ENC.Length);
                // Close flushes the last block into enc before ToArray reads it.
                cs.Close();
                return enc.ToArray();
            }
            
          
        }

        /// <summary>
        /// Decrypts text made by the string encryptor above. The reader decodes UTF-8 by default
        /// and detects a byte-order mark. Zero padding stays in the plaintext: a 16-byte block
        /// holding "abc" decodes to "abc" followed by thirteen '\0' characters, which callers have
        /// to trim.
        /// </summary>
        static public String DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;
                

            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.KeySize = 128;
                aesAlg.BlockSize = 128;
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                using (MemoryStream ms = new MemoryStream(cipherText))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(cs))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = reader.ReadToEnd();
                        }
                    }
                }
            }


            return plaintext;

        }

        /// <summary>
        /// Decrypts to raw bytes with no padding, so cipherText must be a whole number of 16-byte
        /// blocks. The result has the same length, including any zero padding added by the
        /// encryptors. Example: 32 cipher bytes give 32 plain bytes.
        /// </summary>
        static public byte[] DecryptStringFromBytes_AesByte(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // Check arguments.
            if (cipherText == null || cipherText.Length <= 0)
            {
                throw new ArgumentNullException("cipherText");
            }
            if (Key == null || Key.Length <= 0)
            {
                throw new ArgumentNullException("Key");
            }
            if (IV == null || IV.Length <= 0)
            {
                throw new ArgumentNullException("IV");
            }

            // Declare the array used to hold
            // the decrypted bytes.
            byte[] plainByte = null;


            // Create an Aes object
            // with the specified key and IV.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.KeySize = 128;
                aesAlg.BlockSize = 128;
                aesAlg.Padding = System.Security.Cryptography.PaddingMode.None;
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for decryption. 
                using (MemoryStream ms = new MemoryStream(cipherText))
                {
                    using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        // ISO-8859-1 maps each byte 0-255 to exactly one char with the same value,
                        // and byte-order-mark detection is off. So every decrypted byte, including
                        // a leading EF BB BF, comes back as one char, and the cast below turns it
                        // back into the same byte.
                        using (StreamReader reader = new StreamReader(cs, System.Text.Encoding.GetEncoding("iso-8859-1"), false))
                        {
                            // Read the decrypted data from the decrypting stream
                            // and place it in an array.
                            if (reader != null)
                            {
                                List<byte> plain = new List<byte>();
                                while (!reader.EndOfStream)
                                {
                                    // EndOfStream is checked before each Read, so the -1 end
                                    // marker is never added to the list.
                                    int p = reader.Read();
                                    plain.Add((byte)p);
                                }

                                // Copies the list into an array that holds exactly the bytes read.
                                plainByte = new byte[plain.Count];

                                int a = 0;
                                foreach (byte q in plain)
                                {
                                    plainByte[a] = q;
                                    a++;
                                }


                            }

                        }
                    }
                }
            }


            return plainByte;

        }

        /// <summary>
        /// Same zero-padded encryption as the byte version of EncryptStringToBytes_Aes, but without
        /// its argument checks. A null ENC fails when its Length is read.
        /// </summary>
        static public Byte[] encryptArrayByte(Byte[] ENC, Byte[] AES_KEY, Byte[] AES_IV)
        {
            using (Aes Aes = Aes.Create())
            {
                Aes.KeySize = 128;
                Aes.KeySize = 128;
                Aes.BlockSize = 128;
                Aes.Padding = System.Security.Cryptography.PaddingMode.Zeros;
                Aes.Key=AES_KEY;
                Aes.IV=AES_IV;
                MemoryStream enc = new MemoryStream();
                CryptoStream cs = new CryptoStream(enc, Aes.CreateEncryptor(AES_KEY, AES_IV), CryptoStreamMode.Write);
                cs.Write(ENC, 0, ENC.Length);
                // Close writes the padded final block into enc before ToArray reads it.
                cs.Close();
                return enc.ToArray();
            }
         

          

        }
    }
}
