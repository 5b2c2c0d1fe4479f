/*
 * Encrypts or decrypts byte arrays and whole files with AES, using a caller-supplied key, IV and
 * cipher mode that defaults to CBC. The in-memory Hide and Show methods call inner directly. The
 * file methods read the source through inner_file, transform it with inner, then write the result
 * with create_file. Exceptions are caught and discarded, so failure shows up as a null array or a
 * false result. One IncaShow overload reads its IV from a file that must hold exactly 16 bytes.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace com.bratanix
{
    public class IncaParser
    {

        /// <summary>
        /// Hands the bytes to inner only when a single Read returns the whole file length; a short
        /// read, a missing file or any exception leaves dst null. The stream is closed in finally
        /// on every path.
        /// </summary>
        private byte[] inner_file(bool encrypt, string src, byte[] key, byte[] iv, CipherMode mode)
        {
            FileStream fsSource = null;
            byte[] dst = null;
            try
            {
                fsSource = File.OpenRead(src);
                byte[] Bsrc = new byte[fsSource.Length];
                if (fsSource.Read(Bsrc, 0, (int)fsSource.Length) == fsSource.Length)
                {
                    dst = inner(encrypt, Bsrc, key, iv, mode);
                }
            }
            catch 
            {
            }
            finally
            {
                if (fsSource != null)
                    fsSource.Close();
            }
            return dst;
        }

        /// <summary>
        /// Returns null for a null or empty src or a null key. It also returns null if any setup or
        /// transform step throws, because bret becomes true only after every stream has been
        /// disposed.
        /// </summary>
        private byte[] inner(bool encrypt, byte[] src, byte[] key, byte[] iv, CipherMode mode)
        {
            bool bret = false;
            byte[] dst = null;

            if (src == null || src.Length == 0)
                return dst;
            if (key == null)
                return dst;
            


            //apply AES

            try
            {
                using (var myAes = new AesManaged())
                {

                    //apply aes mode
                    myAes.Mode = mode;

                    //κλειδί
                    myAes.KeySize = key.Length * 8;
                    // KeySize is derived from the key's byte count before Key is assigned, so a
                    // 16-byte key gives 128 bits and a 32-byte key gives 256. A length AES rejects
                    // throws, which ends as null.
                    myAes.Key = key;

                    myAes.IV = iv;


                    using (var encryptor = encrypt ? myAes.CreateEncryptor() : myAes.CreateDecryptor())
                    {
                        // Encryption writes into an empty MemoryStream, while decryption reads
                        // from one wrapping the ciphertext, so the CryptoStream mode on the next
                        // line must follow the same flag.
                        using (var msEncrypt = encrypt ? new MemoryStream() : new MemoryStream(src))
                        {
                            using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, encrypt ? CryptoStreamMode.Write : CryptoStreamMode.Read))
                            {
                                if (encrypt)
                                {
                                    csEncrypt.Write(src, 0, src.Length);
                                    // FlushFinalBlock emits the padded last block before ToArray
                                    // reads the buffer; without it the output would lack that
                                    // block.
                                    csEncrypt.FlushFinalBlock();
                                    dst = msEncrypt.ToArray();
                                }
                                else
                                {
                                    // The plaintext is never longer than the ciphertext, so
                                    // src.Length bounds the buffer. Read may return fewer bytes
                                    // than asked, so the loop repeats until Read returns zero.
                                    // Resize then trims to the bytes read; for example, 32 bytes
                                    // of ciphertext whose last block carries 5 bytes of PKCS7
                                    // padding leave 27.
                                    dst = new byte[src.Length];
                                    int total = 0, n;
                                    while (total < dst.Length && (n = csEncrypt.Read(dst, total, dst.Length - total)) > 0)
                                        total += n;
                                    Array.Resize(ref dst, total);
                                }
                            }
                        }
                    }
                }
                bret = true;            
            }
            catch
            {
            }

            if (!bret)
                return null;

            return dst;
        }
                

        /// <summary>
        /// Encrypts in memory and returns null on failure; IncaMemShow below is the matching
        /// decryption.
        /// </summary>
        public byte[] IncaMemHide(byte[] src, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            return inner(true, src, key, iv, mode);
        }

        public byte[] IncaMemShow(byte[] src, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            return inner(false, src, key, iv, mode);
        }

        /// <summary>
        /// Does no argument checks of its own and relies on inner_file and inner to yield null on
        /// bad input. It reports false if that happens or if writing dst fails.
        /// </summary>
        public bool IncaHide(string src, string dst, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            byte[] result = inner_file(true, src, key, iv, mode);
            return (result != null && create_file(dst, result));
        }

        public bool IncaShow(string src, string dst, byte[] key, byte[] iv, CipherMode mode = CipherMode.CBC)
        {
            bool bret = false;

            // Every argument, including a non-empty IV, is checked before any file is opened.
            if (string.IsNullOrEmpty(src)
                || string.IsNullOrEmpty(dst)
                || key == null
                || key.Length == 0
                || iv == null
                || iv.Length == 0)
                return bret;

            byte[] result = inner_file(false, src, key, iv, mode);

            if (result != null)
                return create_file(dst, result);

            return bret;
        }


        public bool IncaShow(string src, string dst, byte[] key, string ivfile, CipherMode mode = CipherMode.CBC)
        {
            FileStream fsSource = null;
            byte[] iv = new byte[16];
            bool bret = false;

            if (string.IsNullOrEmpty(src)
                || string.IsNullOrEmpty(dst)
                || key == null
                || key.Length == 0
                || string.IsNullOrEmpty(ivfile))
                return bret;

            try
            {
                fsSource = File.OpenRead(ivfile);
                // 16 bytes is the AES block and IV size. Any other file length returns false
                // without reading src.
                if (fsSource.Length == 16 && fsSource.Read(iv, 0, 16) == 16)
                {
                    byte[] result = inner_file(false, src, key, iv, mode);
                    if (result != null)
                        return create_file(dst, result);
                }
            }
            catch 
            { 
            }
            finally
            {
                if (fsSource != null)
                    fsSource.Close();
            }
            return bret;
        }

        /// <summary>
        /// Returns true only when the write and close both succeed. If the file was created and
        /// then a later step throws, the partly written dst is deleted.
        /// </summary>
        private static bool create_file(string dst, byte[] bdst)
        {
            bool bret = false;
            FileStream fsDest = null;
            bool dest_fopen = false;
            try
            {
                fsDest = File.Create(dst);
                dest_fopen = true;
                fsDest.Write(bdst, 0, bdst.Length);
                fsDest.Close();
                bret = true;
            }
            catch
            {
                if (fsDest != null)
                    fsDest.Close();
                if (dest_fopen)
                    File.Delete(dst);
            }

            return bret;
        }
    }
}
