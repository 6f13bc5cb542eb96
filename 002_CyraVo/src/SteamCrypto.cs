using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CyraVo
{
    /// <summary>
    /// cifratura simmetrica AES, chiave e IV derivati dalla passphrase, testo cifrato in Base64.
    /// Deterministica: stesso testo e passphrase danno sempre lo stesso cifrato.
    /// </summary>
    public class SteamCrypto
    {
        protected static readonly byte[] salt = Encoding.UTF8.GetBytes("CyraVo.SteamCrypto");

        protected static Aes creaAes(string passphrase)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(passphrase, salt, 1000))
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
            }
            return aes;
        }

        public static string EncryptString(string testo, string passphrase)
        {
            using (Aes aes = creaAes(passphrase))
            using (ICryptoTransform enc = aes.CreateEncryptor())
            {
                byte[] dati = Encoding.UTF8.GetBytes(testo);
                return Convert.ToBase64String(enc.TransformFinalBlock(dati, 0, dati.Length));
            }
        }

        /// <summary>
        /// con un'altra passphrase lancia CryptographicException
        /// </summary>
        public static string DecryptString(string cifrato, string passphrase)
        {
            using (Aes aes = creaAes(passphrase))
            using (ICryptoTransform dec = aes.CreateDecryptor())
            {
                byte[] dati = Convert.FromBase64String(cifrato);
                return Encoding.UTF8.GetString(dec.TransformFinalBlock(dati, 0, dati.Length));
            }
        }
    }
}
