/*
 * Protects data with one 32-byte key per blob. Encrypt derives separate encryption and MAC keys
 * from it, encrypts under a fresh random IV, and tags header, IV and ciphertext. TryDecrypt
 * rebuilds the same keys and tag and decrypts only on a match. The header is not stored in the
 * blob, so both calls must get the identical string, as built by BuildBodyHeader or
 * BuildWrapHeader.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Elsa.Services.TeamComments
{
    /// <summary>
    /// コメントの暗号化。
    ///
    /// 32 バイトの鍵から、暗号化用と認証用の鍵をそれぞれ HMAC-SHA256 で派生させる。
    /// 本文は AES-256-CBC（PKCS7）で暗号化し、ヘッダー・IV・暗号文に対する HMAC-SHA256 を
    /// 認証タグとして付ける（Encrypt-then-MAC）。復号時は認証タグを先に照合し、
    /// 一致したときだけ復号する。
    /// </summary>
    public static class TeamCommentCrypto
    {
        private const int ContentKeySize = 32;
        private const int IvSize = 16;
        private const string HkdfInfoEnc = "elsa-team-comment/v1/enc";
        private const string HkdfInfoMac = "elsa-team-comment/v1/mac";

        /// <summary>
        /// Each call returns 32 new bytes from a cryptographic random generator, the length Encrypt
        /// requires.
        /// </summary>
        public static byte[] GenerateContentKey()
        {
            var key = new byte[ContentKeySize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(key);
            }
            return key;
        }

        /// <summary>本文ブロブの認証に含める文脈。対象と鍵IDを含める。</summary>
        public static string BuildBodyHeader(string audienceId, string keyId)
        {
            // For audience "t1" and key "k1" this gives "elsa-team-comment/v1|body|t1|k1";
            // checking under any other audience, key ID or the wrap header fails the tag.
            return "elsa-team-comment/v1|body|" + audienceId + "|" + keyId;
        }

        /// <summary>包みブロブの認証に含める文脈。対象と鍵IDを含めて本文と取り違えない。</summary>
        public static string BuildWrapHeader(string audienceId, string keyId)
        {
            return "elsa-team-comment/v1|wrap|" + audienceId + "|" + keyId;
        }

        public static EncryptedBlob Encrypt(byte[] key, byte[] plaintext, string header)
        {
            // Wrong-length keys throw here, whereas TryDecrypt just returns false for them.
            if (key == null || key.Length != ContentKeySize)
            {
                throw new ArgumentException("鍵は " + ContentKeySize + " バイト必要です。", nameof(key));
            }
            if (plaintext == null)
            {
                throw new ArgumentNullException(nameof(plaintext));
            }

            var encKey = DeriveHkdfKey(key, HkdfInfoEnc);
            var macKey = DeriveHkdfKey(key, HkdfInfoMac);

            // A fresh IV per call makes two encryptions of the same plaintext differ in ciphertext
            // and tag.
            var iv = new byte[IvSize];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(iv);
            }

            byte[] ciphertext;
            using (var aes = Aes.Create())
            {
                aes.KeySize = 256;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = encKey;
                aes.IV = iv;
                using (var enc = aes.CreateEncryptor())
                {
                    // PKCS7 always pads, rounding up to the next multiple of 16: a 32-byte content
                    // key becomes 48 bytes and an empty plaintext 16.
                    ciphertext = enc.TransformFinalBlock(plaintext, 0, plaintext.Length);
                }
            }

            var mac = ComputeMac(macKey, header, iv, ciphertext);
            return new EncryptedBlob
            {
                IvBase64 = Convert.ToBase64String(iv),
                CiphertextBase64 = Convert.ToBase64String(ciphertext),
                MacBase64 = Convert.ToBase64String(mac)
            };
        }

        /// <summary>
        /// 復号を試みる。認証タグが合わなければ false を返し、平文は取り出さない。
        /// </summary>
        public static bool TryDecrypt(byte[] key, EncryptedBlob blob, string header, out byte[] plaintext)
        {
            plaintext = Array.Empty<byte>();
            if (key == null || key.Length != ContentKeySize || blob == null)
            {
                return false;
            }

            byte[] iv, ciphertext, expectedMac;
            try
            {
                // A null field reads as empty and decodes to zero bytes, which the length check
                // below then rejects.
                iv = Convert.FromBase64String(blob.IvBase64 ?? string.Empty);
                ciphertext = Convert.FromBase64String(blob.CiphertextBase64 ?? string.Empty);
                expectedMac = Convert.FromBase64String(blob.MacBase64 ?? string.Empty);
            }
            catch (FormatException)
            {
                return false;
            }

            // Encrypt always outputs a 16-byte IV and at least one 16-byte block, so anything
            // shorter cannot be valid.
            if (iv.Length != IvSize || ciphertext.Length == 0)
            {
                return false;
            }

            // 認証を先に通し、一致したときにだけ復号へ進む。
            var macKey = DeriveHkdfKey(key, HkdfInfoMac);
            var calculated = ComputeMac(macKey, header, iv, ciphertext);
            // Any mismatch, a tag of the wrong length included, returns false before the
            // encryption key is derived.
            if (!ConstantTimeEquals(calculated, expectedMac))
            {
                return false;
            }

            var encKey = DeriveHkdfKey(key, HkdfInfoEnc);
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.KeySize = 256;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.Key = encKey;
                    aes.IV = iv;
                    using (var dec = aes.CreateDecryptor())
                    {
                        plaintext = dec.TransformFinalBlock(ciphertext, 0, ciphertext.Length);
                    }
                }
                return true;
            }
            catch (CryptographicException)
            {
                // 認証を先に通しているのでここへはほぼ来ないが、パディング不正に備えて残す。
                plaintext = Array.Empty<byte>();
                return false;
            }
        }

        /// <summary>
        /// 鍵と用途の文字列から、用途ごとの鍵を HMAC-SHA256 で派生させる。
        /// </summary>
        private static byte[] DeriveHkdfKey(byte[] key, string info)
        {
            // The input key is the HMAC key and the purpose string the message, so the enc and mac
            // purposes give two different 32-byte keys from one key.
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(Encoding.UTF8.GetBytes(info));
            }
        }

        /// <summary>
        /// ヘッダー・IV・暗号文を一つのバッファに連結して HMAC-SHA256 を計算する。
        /// </summary>
        private static byte[] ComputeMac(byte[] key, string header, byte[] iv, byte[] ciphertext)
        {
            var headerBytes = Encoding.UTF8.GetBytes(header ?? string.Empty);
            // Layout is header bytes, then the 16 IV bytes, then the ciphertext, with no
            // separators or length fields.
            var data = new byte[headerBytes.Length + iv.Length + ciphertext.Length];
            Buffer.BlockCopy(headerBytes, 0, data, 0, headerBytes.Length);
            Buffer.BlockCopy(iv, 0, data, headerBytes.Length, iv.Length);
            Buffer.BlockCopy(ciphertext, 0, data, headerBytes.Length + iv.Length, ciphertext.Length);
            using (var hmac = new HMACSHA256(key))
            {
                return hmac.ComputeHash(data);
            }
        }

        /// <summary>
        /// 比較にかかる時間を内容によらず一定にする。
        /// </summary>
        private static bool ConstantTimeEquals(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            // Differing lengths already make diff nonzero, e.g. 32 ^ 31 = 63, and the loop still
            // walks the shorter array, so timing does not depend on where bytes differ.
            int diff = a.Length ^ b.Length;
            int length = Math.Min(a.Length, b.Length);
            for (int i = 0; i < length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
