using System;
using System.IO;
using System.Security.Cryptography;

namespace Common
{
    /// <summary>
    /// 说明：X.509公钥（SubjectPublicKeyInfo）与PKCS#8私钥（PrivateKeyInfo）的解码。
    /// </summary>
    public sealed partial class RSAFromPkcs8
    {
        // rsaEncryption 1.2.840.113549.1.1.1 的 OID 内容
        private static readonly byte[] RsaOid = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };

        /// <summary>
        /// 读取一个标签为tag的DER元素头，返回其内容长度；标签不符返回-1
        /// </summary>
        private static int ReadTagLength(BinaryReader binr, byte tag)
        {
            if (binr.ReadByte() != tag)
                return -1;
            int len = binr.ReadByte();
            if (len > 0x80)
            {
                int count = len & 0x7F;
                len = 0;
                for (int i = 0; i < count; i++)
                    len = (len << 8) | binr.ReadByte();
            }
            return len;
        }

        /// <summary>
        /// 读取算法标识 SEQUENCE { OID, NULL }，是RSA时返回true
        /// </summary>
        private static bool ReadRsaAlgorithm(BinaryReader binr)
        {
            int seqLen = ReadTagLength(binr, 0x30);
            if (seqLen < 0)
                return false;
            long end = binr.BaseStream.Position + seqLen;
            int oidLen = ReadTagLength(binr, 0x06);
            if (oidLen < 0 || !CompareBytearrays(binr.ReadBytes(oidLen), RsaOid))
                return false;
            binr.BaseStream.Seek(end, SeekOrigin.Begin);
            return true;
        }

        private static RSACryptoServiceProvider DecodeX509PublicKey(byte[] x509key)
        {
            BinaryReader binr = new BinaryReader(new MemoryStream(x509key));
            try
            {
                if (ReadTagLength(binr, 0x30) < 0 || !ReadRsaAlgorithm(binr))
                    return null;
                // BIT STRING 的第一个字节是未用位数，必须为0
                if (ReadTagLength(binr, 0x03) < 0 || binr.ReadByte() != 0x00)
                    return null;
                if (ReadTagLength(binr, 0x30) < 0)
                    return null;
                byte[] modulus = binr.ReadBytes(GetIntegerSize(binr));
                byte[] exponent = binr.ReadBytes(GetIntegerSize(binr));
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                RSA.ImportParameters(new RSAParameters { Modulus = modulus, Exponent = exponent });
                return RSA;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                binr.Close();
            }
        }

        private static RSACryptoServiceProvider DecodePrivateKeyInfo(byte[] pkcs8)
        {
            BinaryReader binr = new BinaryReader(new MemoryStream(pkcs8));
            try
            {
                if (ReadTagLength(binr, 0x30) < 0)
                    return null;
                // 版本号 INTEGER 0
                if (ReadTagLength(binr, 0x02) != 1 || binr.ReadByte() != 0x00)
                    return null;
                if (!ReadRsaAlgorithm(binr))
                    return null;
                int keyLen = ReadTagLength(binr, 0x04);
                if (keyLen < 0)
                    return null;
                return DecodeRSAPrivateKey(binr.ReadBytes(keyLen));
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                binr.Close();
            }
        }
    }
}
