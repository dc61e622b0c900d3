/*
 * Signs and verifies text with RSA and SHA-1, and encrypts and decrypts text with RSA under PKCS#1
 * v1.5 padding, taking keys as Base64 strings. Text becomes bytes through a caller-named encoding;
 * signatures and ciphertext leave and arrive as Base64. Signing and decryption parse the private
 * key on every call. Verification pulls the public key's modulus and exponent from fixed byte
 * offsets, while encryption first strips PEM armor and passes the bytes to DecodeX509PublicKey.
 * The only shared state is the read-only armor list, so calls need no particular order.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Common
{
    /// <summary>
    /// 说明：RSA签名、验签和加解密类，私钥为PKCS#8格式，签名使用SHA1。
    /// </summary>
    public sealed partial class RSAFromPkcs8
    {
        /// <summary>
        /// 公钥中在解码前需去除的PEM头尾及换行文本
        /// </summary>
        private static readonly string[] PublicKeyArmor = new string[] { "-----BEGIN PUBLIC KEY-----", "-----END PUBLIC KEY-----", "\r", "\n" };

        public static string Sign(string content, string privateKey, string input_charset)
        {
            // Encoding.GetEncoding throws for an unknown charset name. The key goes straight to
            // DecodePemPrivateKey, which strips nothing, so it must be bare Base64 without
            // BEGIN/END lines.
            byte[] signData = Encoding.GetEncoding(input_charset).GetBytes(content);
            RSACryptoServiceProvider rsa = DecodePemPrivateKey(privateKey);
            SHA1 sh = new SHA1CryptoServiceProvider();
            // SignData hashes the bytes with SHA-1 and signs that digest, so callers pass the raw
            // content, not a hash.
            byte[] signQueryParam = rsa.SignData(signData, sh);
            return Convert.ToBase64String(signQueryParam);
        }

        public static bool Verify(string content, string signedString, string publicKey, string input_charset)
        {
            byte[] Data = Encoding.GetEncoding(input_charset).GetBytes(content);
            // A malformed Base64 signature throws FormatException here, before any key work.
            byte[] data = Convert.FromBase64String(signedString);
            // The public key is read by fixed offsets, not by DecodePemPublicKey. It must be bare
            // Base64 holding at least 162 bytes, with the modulus and exponent at the positions
            // ConvertFromPublicKey expects.
            RSAParameters paraPub = ConvertFromPublicKey(publicKey);
            RSACryptoServiceProvider rsaPub = new RSACryptoServiceProvider();
            rsaPub.ImportParameters(paraPub);
            SHA1 shPub = new SHA1CryptoServiceProvider();
            // A signature that does not match yields false rather than an exception.
            return rsaPub.VerifyData(Data, shPub, data);
        }

        public static String EncryptData(String resData, string publicKey, string input_charset)
        {
            byte[] data = Encoding.GetEncoding(input_charset).GetBytes(resData);
            // The whole plaintext goes through a single RSA operation. Under PKCS#1 v1.5 it can be
            // at most the modulus length minus 11 bytes, for example 117 bytes for a 128-byte
            // modulus.
            return RsaEncrypt(data, publicKey, input_charset);
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="resData">密文</param>
        /// <param name="privateKey">私钥</param>
        /// <param name="input_charset">编码格式</param>
        /// <returns>明文</returns>
        public static String DecryptData(String resData, string privateKey, string input_charset)
        {
            byte[] data = Convert.FromBase64String(resData);
            // Each block must be exactly one 128-byte RSA ciphertext.
            int blockSize = 128; //为了兼容java的1024位公钥加密
            string temp = "";
            int iAry = 0;
            // Integer division fixes the block count: 256 bytes give two blocks, covering bytes
            // 0–127 and 128–255. 300 bytes also give two, and the last 44 bytes are never read.
            while (iAry < data.Length/blockSize)
            {
                byte[] data1 = new byte[blockSize];
                for (int j = 0; j < blockSize; j++)
                {
                    data1[j] = data[j + blockSize*iAry];
                }
                // Each block is decrypted and decoded to text on its own, and the pieces are
                // joined in order. RsaDecrypt parses the private key again for each block.
                temp = temp + RsaDecrypt(data1, privateKey, input_charset);
                iAry++;
            }
            return temp;
        }

        private static string RsaEncrypt(byte[] data, string publicKey, string input_charset)
        {
            RSACryptoServiceProvider rsa = DecodePemPublicKey(publicKey);
            // Passing false selects PKCS#1 v1.5 padding, which DecryptData's partner RsaDecrypt
            // also uses.
            byte[] encrypted = rsa.Encrypt(data, false);
            return Convert.ToBase64String(encrypted);
        }

        private static string RsaDecrypt(byte[] data, string privateKey, string input_charset)
        {
            RSACryptoServiceProvider rsa = DecodePemPrivateKey(privateKey);
            byte[] decrypted = rsa.Decrypt(data, false);
            Encoding encoding = Encoding.GetEncoding(input_charset);
            // GetCharCount sizes the buffer exactly, so GetChars fills it with no trailing unused
            // characters.
            char[] charData = new char[encoding.GetCharCount(decrypted, 0, decrypted.Length)];
            encoding.GetChars(decrypted, 0, decrypted.Length, charData, 0);
            return new string(charData);
        }

        private static RSACryptoServiceProvider DecodePemPublicKey(string pemstr)
        {
            string key = pemstr;
            // The armor strings are removed in list order, including every CR and LF, so
            // multi-line PEM text collapses to a single Base64 run.
            foreach (string armor in PublicKeyArmor)
            {
                if (!string.IsNullOrEmpty(armor))
                    key = key.Replace(armor, "");
            }
            key = key.Trim();
            byte[] pkcs8publickey = Convert.FromBase64String(key);
            if (pkcs8publickey != null)
            {
                return DecodeX509PublicKey(pkcs8publickey);
            }
            return null;
        }

        private static RSACryptoServiceProvider DecodePemPrivateKey(string pemstr)
        {
            // Unlike the public-key path, no armor or line breaks are removed here.
            byte[] pkcs8privatekey = Convert.FromBase64String(pemstr);
            if (pkcs8privatekey != null)
            {
                return DecodePrivateKeyInfo(pkcs8privatekey);
            }
            return null;
        }

        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            // Arrays of different lengths fail at once; otherwise the loop stops at the first
            // differing byte.
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }

        private static RSACryptoServiceProvider DecodeRSAPrivateKey(byte[] privkey)
        {
            MemoryStream ms = new MemoryStream(privkey);
            BinaryReader binr = new BinaryReader(ms);
            try
            {
                byte bt;
                // ReadUInt16 is little-endian, so 0x8130 matches the bytes 0x30 0x81, after which
                // one more byte is skipped. 0x8230 matches 0x30 0x82, after which two bytes are
                // skipped. Any other header returns null.
                UInt16 twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130)
                    binr.ReadByte();
                else if (twobytes == 0x8230)
                    binr.ReadInt16();
                else
                    return null;
                twobytes = binr.ReadUInt16();
                // The next three bytes must be 0x02, 0x01 and 0x00; otherwise parsing stops with
                // null.
                if (twobytes != 0x0102)
                    return null;
                bt = binr.ReadByte();
                if (bt != 0x00)
                    return null;
                // Eight integers are read in fixed order: modulus, public exponent, private
                // exponent, both primes, both CRT exponents, then the coefficient. Each length
                // comes from GetIntegerSize.
                int elemcount = GetIntegerSize(binr);
                byte[] modulus = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] e = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] d = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] p = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] q = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] dp = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] dq = binr.ReadBytes(elemcount);
                elemcount = GetIntegerSize(binr);
                byte[] iq = binr.ReadBytes(elemcount);
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSAParameters RSAparams = new RSAParameters {
                    Modulus = modulus, Exponent = e, D = d, P = p, Q = q, DP = dp, DQ = dq, InverseQ = iq
                };
                RSA.ImportParameters(RSAparams);
                return RSA;
            }
            catch (Exception)
            {
                // A short or corrupt buffer makes a read throw, which is turned into a null result
                // instead of an exception.
                return null;
            }
            finally
            {
                // Closing the BinaryReader also closes the MemoryStream beneath it, on both the
                // success and the failure paths.
                binr.Close();
            }
        }

        private static int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0x00;
            byte lowbyte = 0x00;
            byte highbyte = 0x00;
            int count = 0;
            bt = binr.ReadByte();
            // If the first byte is not 0x02, that byte has already been consumed and 0 is
            // returned, so the caller's ReadBytes yields an empty array.
            if (bt != 0x02)
                return 0;
            bt = binr.ReadByte();
            // 0x81 means the next byte is the length; 0x82 means the next two bytes, high byte
            // first. For 0x82 0x01 0x00, modint is {0x00, 0x01, 0, 0}, which gives 256. Any other
            // byte is the length itself.
            if (bt == 0x81)
                count = binr.ReadByte();
            else if (bt == 0x82)
            {
                highbyte = binr.ReadByte();
                lowbyte = binr.ReadByte();
                byte[] modint = {lowbyte, highbyte, 0x00, 0x00};
                count = BitConverter.ToInt32(modint, 0);
            }
            else
            {
                count = bt;
            }
            // Leading zero bytes are dropped from the count. For length 129 whose first value byte
            // is 0x00, one zero is read and the count falls to 128. The read that stops the loop
            // consumes the first nonzero byte, so the seek steps back one to leave it for
            // ReadBytes.
            while (binr.ReadByte() == 0x00)
            {
                count -= 1;
            }
            binr.BaseStream.Seek(-1, SeekOrigin.Current);
            return count;
        }

        private static RSAParameters ConvertFromPublicKey(string publicKey)
        {
            byte[] data = Convert.FromBase64String(publicKey);
            // 162 is the first index past the exponent copy, which takes 3 bytes from offset 159.
            if (data.Length < 162)
                throw new ArgumentException("Invalid Public key");
            RSAParameters paras = new RSAParameters();
            paras.Modulus = new byte[128];
            paras.Exponent = new byte[3];
            Array.Copy(data, 29, paras.Modulus, 0, 128);
            Array.Copy(data, 159, paras.Exponent, 0, 3);
            return paras;
        }

        private static RSAParameters ConvertFromPrivateKey(string privateKey)
        {
            byte[] data = Convert.FromBase64String(privateKey);
            // Trace: the modulus is copied from 11–138, pos moves past 2 bytes to 141, and the
            // exponent is 141–143. Skipping 4 reaches 148, and D is 148–275, so pos is 276.
            if (data.Length < 609)
                throw new ArgumentException("Invalid Public key");
            RSAParameters pm = new RSAParameters();
            int pos = 11; //{1.2 840.113549.1.1.1}
            pm.Modulus = new byte[128];
            Array.Copy(data, pos, pm.Modulus, 0, 128);
            pos += 128;
            pos += 2;
            pm.Exponent = new byte[3];
            Array.Copy(data, pos, pm.Exponent, 0, 3);
            pos += 3;
            pos += 4;
            pm.D = new byte[128];
            Array.Copy(data, pos, pm.D, 0, 128);
            pos += 128;
            // If the byte after pos is 64, the next 64-byte field starts 2 bytes on; otherwise it
            // starts 3 bytes on. At pos 276 that means P begins at 278 or 279.
            if (data[(pos + 1)] == 64)
                pos += 2;
            else
                pos += 3;
            pm.P = new byte[64];
            Array.Copy(data, pos, pm.P, 0, 64);
            pos += 64;
            if (data[(pos + 1)] == 64)
                pos += 2;
            else
                pos += 3;
            pm.Q = new byte[64];
            Array.Copy(data, pos, pm.Q, 0, 64);
            pos += 64;
            if (data[(pos + 1)] == 64)
                pos += 2;
            else
                pos += 3;
            pm.DP = new byte[64];
            Array.Copy(data, pos, pm.DP, 0, 64);
            pos += 64;
            if (data[(pos + 1)] == 64)
                pos += 2;
            else
                pos += 3;
            pm.DQ = new byte[64];
            Array.Copy(data, pos, pm.DQ, 0, 64);
            pos += 64;
            if (data[(pos + 1)] == 64)
                pos += 2;
            else
                pos += 3;
            pm.InverseQ = new byte[64];
            Array.Copy(data, pos, pm.InverseQ, 0, 64);
            return pm;
        }
    }
}
