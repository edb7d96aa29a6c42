/*
 * Computes and checks a hash seal over stored license values so that edits to the record, or a
 * clock set back, can be detected. GenerateHash produces the seal, and ValidateIntegrity runs four
 * checks in a fixed order, returning the first failure message.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ralvenor.Helpers
{
    internal class LicenseGuard
    {
        private static readonly string _salt = "LICENSE_SALT_PLACEHOLDER";

        /// <summary>
        /// Each date is formatted to whole seconds, so values differing only in milliseconds hash
        /// the same. The SHA-256 digest comes back as 44-character Base64.
        /// </summary>
        public static string GenerateHash(DateTime dateExp, DateTime maxDateSeen,int idChannel)
        {
            string raw = $"{dateExp:yyyyMMddHHmmss}|{maxDateSeen:yyyyMMddHHmmss}|{idChannel}|{_salt}";
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Clock and verification checks run before the hash. With maxDateSeen at 10:00, a now of
        /// 09:56 passes the 5-minute tolerance but 09:54 fails.
        /// </summary>
        public static (bool , string) ValidateIntegrity(DateTime now,DateTime dateExp, DateTime dateVerify, DateTime maxDateSeen,int idChannel, string storedHash)
        {
            // 1. Validar que el reloj no sea retrocedido
            if (now < maxDateSeen.AddMinutes(-5))
                return (false,$"Reloj retrocedido. Fecha actual: {now}, máxima registrada: {maxDateSeen}");

            // 2. Validar que DateVerify no sea futuro (≤ 5 min de tolerancia)
            if (dateVerify > now.AddMinutes(5))
                return (false,"Fecha de verificación inconsistente.");


            // 3. Validar hash
            string expectedHash = GenerateHash(dateExp, maxDateSeen,idChannel);
            if (storedHash != expectedHash)
                return (false,"Integridad de licencia comprometida.");

            // 4. Validar expiración
            if (now > dateExp)
                return (false,$"Licencia expirada el {dateExp:dd/MM/yyyy}.");

            return (true,"OK");
        }
    }
}
