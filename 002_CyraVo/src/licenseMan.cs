/*
 * Maps customer and application codes to a license count, and builds or reads back an encrypted
 * key holding the customer, application, expiry date and license count. The encryption key and the
 * text stripped on decoding both come from cliente, applicativo and licenze, so a decode must use
 * the same three values that built the key.
 */
using System;
using System.Web;

using logger;

namespace CyraVo {
    /// <summary>
    /// license manager (encrypt, decrypt)
    /// </summary>
    public class licenseMan {

        /// <summary>
        /// Calcola num license da struttura
        /// </summary>
        /// <param name="cliente"></param>
        /// <param name="applicativo"></param>
        /// <returns></returns>
        public static int getLicenseNum(string cliente, string applicativo) {
            // Unknown customers get 1. The two codes checked against "GPW" also keep 1 for any
            // other application.
            int retval = 1;
            switch (cliente) {
                case "CyraVo":
                    retval = 50;
                    break;
                case "ETS":
                    if (applicativo == "GPW") {
                        retval = 35;
                    }
                    break;
                case "SPS":
                    if (applicativo == "GPW") {
                        retval = 11;
                    }
                    break;

                default:
                    retval = 1;
                    break;
            }
            return retval;
        }

        public static string getAuthKey(string cliente, string applicativo, int licenze, DateTime expiryDate) {
            string retval = "";
            // Layout: cliente#, then applicativo left-padded with '-' to 20 characters, then -,
            // the date and %licenze%. The "/" in the format is replaced by the current culture's
            // date separator.
            string crypMsg = string.Format("{0}#{1}-{2}%{3}%", cliente, applicativo.PadLeft(20, '-'), expiryDate.ToString("yyyy/MM/dd"), licenze);
            // Customer left-padded with ':' to 50 characters, then "|" and the application code.
            string Key = string.Format("{0}|{1}", cliente.PadLeft(50, ':'), applicativo);
            retval = SteamCrypto.EncryptString(crypMsg, Key);
            return retval;
        }

        public static DateTime expiryDateByAuthKey(string cliente, string applicativo, int licenze, string authKey) {
            // Returned when decryption or parsing fails, so a bad key reads as expired ten years
            // ago.
            DateTime retval = DateTime.Today.AddYears(-10);
            string cryptString = "";
            try {
                string Key = string.Format("{0}|{1}", cliente.PadLeft(50, ':'), applicativo);
                cryptString = SteamCrypto.DecryptString(authKey, Key);
                // Stripping the rebuilt prefix and the "%licenze%" suffix should leave only the
                // date. If licenze differs from the encoded count, the suffix stays, the
                // current-culture parse fails and the default is returned.
                retval = Convert.ToDateTime(cryptString.Replace(string.Format("{0}#{1}-", cliente, applicativo.PadLeft(20, '-')), "").Replace(string.Format("%{0}%", licenze), ""));
            } catch (Exception exc) {
                lg.scriviLog($"Errore decodifica auth key:{Environment.NewLine}cliente:{cliente}{Environment.NewLine}applicativo:{applicativo}{Environment.NewLine}errore:{exc}", tipoLog.EXCEPTION);
            }
            return retval;
        }
    }
}
