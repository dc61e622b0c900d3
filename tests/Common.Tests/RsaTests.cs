/*
 * Checks RSAFromPkcs8 signing, verification, encryption and decryption with a fresh 1024-bit key
 * for each test instance. The constructor hand-encodes that key in DER: the private key as an RSA
 * key sequence wrapped in a PKCS#8 structure, and the public key as an X.509 SubjectPublicKeyInfo,
 * given both as bare Base64 and as PEM with line breaks.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace Common.Tests
{
    public class RsaTests
    {
        static readonly byte[] RsaAlgorithm = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

        readonly string privateKey;
        readonly string publicKeyBase64;
        readonly string publicKeyPem;

        public RsaTests()
        {
            RSAParameters k = new RSACryptoServiceProvider(1024).ExportParameters(true);
            byte[] rsaPrivate = Der(0x30, Int(new byte[] { 0 }), Int(k.Modulus), Int(k.Exponent), Int(k.D),
                Int(k.P), Int(k.Q), Int(k.DP), Int(k.DQ), Int(k.InverseQ));
            // Version 0, then the algorithm identifier, then the RSA key sequence inside an OCTET
            // STRING (tag 0x04).
            privateKey = Convert.ToBase64String(Der(0x30, Int(new byte[] { 0 }), RsaAlgorithm, Der(0x04, rsaPrivate)));
            // The zero byte that opens the BIT STRING (tag 0x03) is its count of unused bits.
            byte[] x509 = Der(0x30, RsaAlgorithm, Der(0x03, new byte[] { 0 }, Der(0x30, Int(k.Modulus), Int(k.Exponent))));
            publicKeyBase64 = Convert.ToBase64String(x509);
            publicKeyPem = "-----BEGIN PUBLIC KEY-----\r\n" + Convert.ToBase64String(x509, Base64FormattingOptions.InsertLineBreaks)
                + "\r\n-----END PUBLIC KEY-----\n";
        }

        static byte[] Int(byte[] value)
        {
            // Leading zeros are stripped and one is added back when the top bit is set, because a
            // DER INTEGER is signed; {0} stays a single zero byte, and a modulus starting 0xC3
            // becomes 00 C3 and so on.
            value = value.SkipWhile(b => b == 0).DefaultIfEmpty((byte)0).ToArray();
            return Der(0x02, value[0] >= 0x80 ? new byte[] { 0 }.Concat(value).ToArray() : value);
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(p => p).ToArray();
            var ms = new MemoryStream();
            ms.WriteByte(tag);
            // Short form below 128 bytes; otherwise long form from the big-endian length without
            // leading zeros, so a 270-byte body is written 0x82 0x01 0x0E.
            if (body.Length < 0x80)
            {
                ms.WriteByte((byte)body.Length);
            }
            else
            {
                byte[] len = BitConverter.GetBytes(body.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                ms.WriteByte((byte)(0x80 | len.Length));
                ms.Write(len, 0, len.Length);
            }
            ms.Write(body, 0, body.Length);
            return ms.ToArray();
        }

        [Fact]
        public void SignThenVerify()
        {
            string signature = RSAFromPkcs8.Sign("订单=42&金额=9.99", privateKey, "utf-8");
            Assert.True(RSAFromPkcs8.Verify("订单=42&金额=9.99", signature, publicKeyBase64, "utf-8"));
            Assert.False(RSAFromPkcs8.Verify("订单=43&金额=9.99", signature, publicKeyBase64, "utf-8"));
        }

        [Fact]
        public void EncryptThenDecrypt()
        {
            string secret = RSAFromPkcs8.EncryptData("秘密 message", publicKeyPem, "utf-8");
            // A 1024-bit modulus gives a 128-byte ciphertext.
            Assert.Equal(128, Convert.FromBase64String(secret).Length);
            Assert.Equal("秘密 message", RSAFromPkcs8.DecryptData(secret, privateKey, "utf-8"));
        }

        [Fact]
        public void MalformedKeysAreRefused()
        {
            string notAKey = Convert.ToBase64String(new byte[200]);
            Assert.ThrowsAny<Exception>(() => RSAFromPkcs8.EncryptData("x", "-----BEGIN PUBLIC KEY-----\n" + notAKey + "\n-----END PUBLIC KEY-----", "utf-8"));
            Assert.ThrowsAny<Exception>(() => RSAFromPkcs8.Sign("x", notAKey, "utf-8"));
            Assert.Throws<ArgumentException>(() => RSAFromPkcs8.Verify("x", notAKey, Convert.ToBase64String(new byte[100]), "utf-8"));
        }
    }
}
