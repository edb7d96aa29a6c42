/*
 * Fetches license and channel records from a remote licensing API and keeps a local license record
 * file whose integrity LicenseGuard checks. The local record holds five semicolon-separated
 * fields: expiry, verification date, last-seen date, channel id and hash, with each date in a
 * fixed 14-digit format. CheckLocalRecord reads the file, validates it through CheckLocal, and on
 * success writes it back with a newer last-seen date and a fresh hash. InitLicenseGuard supplies
 * the first last-seen date together with its matching hash.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Text;
using System.Threading.Tasks;
using Ralvenor.Infrastructure.Models;
using System.Linq;
using System.Windows;

namespace Ralvenor.Helpers
{
    internal class ValidateLicense
    {
        private const string DateFormat = "yyyyMMddHHmmss";

        public async Task<License> Validate(int id, string serial, string descrip)
        {
            using (var client = new HttpClient())
            {
                // All arguments travel escaped in the query string of a POST with an empty JSON
                // body. The response is read as a JSON array, and only its first element is
                // returned.
                var url = $"http://licensing.example/api/GuardarLicencia?id_usuario={id}&codsistema=26&cliente={Uri.EscapeDataString(descrip ?? string.Empty)}&serial={Uri.EscapeDataString(serial ?? string.Empty)}&newversion=1";

                // Si se desea enviar datos en el body (opcional)
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

                // A network error, a non-success status (via EnsureSuccessStatusCode) or JSON that
                // does not parse is printed and returns null; an empty array also ends in null
                // through FirstOrDefault.
                try
                {
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();

                    var license = JsonSerializer.Deserialize<List<License>>(result, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    return license?.FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Excepción: " + ex.Message);
                    return null;
                }
            }
        }

        public async Task<Channel> GetChannel(string login)
        {
            // Usamos HttpClient para realizar la solicitud HTTP
            using (var client = new HttpClient())
            {
                // Only HttpRequestException is caught, so a response body that is not valid JSON
                // throws JsonException to the caller instead of returning null.
                try
                {
                    // Dirección del servidor de la API
                    string url = "http://licensing.example/api/BuscarDatosCanal?login=" + Uri.EscapeDataString(login ?? string.Empty);

                    // Realizar la solicitud GET
                    HttpResponseMessage response = await client.GetAsync(url);

                    // Asegurarnos de que la respuesta fue exitosa
                    response.EnsureSuccessStatusCode();

                    // Leer el contenido de la respuesta
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var channels = JsonSerializer.Deserialize<List<Channel>>(responseBody, new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    });

                    return channels?.FirstOrDefault();
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine($"Error: {e.Message}");
                    return null;
                }
            }
        }

        public (bool, string) CheckLocal(DateTime dateExp, DateTime dateVerify, DateTime maxDateSeen, int idChannel, string storedHash)
        {
            DateTime realNow = DateTime.Now;

            // VALIDACIÓN DE INTEGRIDAD
            var (isValid, message) = LicenseGuard.ValidateIntegrity( realNow, dateExp, dateVerify, maxDateSeen, idChannel, storedHash);
            if (!isValid)
                return (false, message);

            // ACTUALIZAR MaxDateSeen si la fecha actual es mayor
            DateTime newMaxDateSeen = realNow > maxDateSeen ? realNow : maxDateSeen;
            string newHash = LicenseGuard.GenerateHash(dateExp, newMaxDateSeen, idChannel);

            int daysToVerify = (int)(realNow - dateVerify).TotalDays;

            // Days remaining are truncated toward zero: 2 days and 20 hours left shows 2.
            return (true, $"Licencia válida. Vence: {dateExp:dd/MM/yyyy}. Días restantes: {(dateExp - realNow).Days}");
        }

        /// <summary>
        /// Valida el registro local (vencimiento;verificación;fecha máxima vista;canal;hash) y, si es válido,
        /// lo reescribe con la fecha máxima vista llevada a ahora, para que la regla del reloj retrocedido
        /// compare con la última fecha vista.
        /// </summary>
        public (bool, string) CheckLocalRecord(string file)
        {
            // A missing file, or a record without exactly five fields, is reported as no license.
            // A field that is not a valid date or integer makes ParseExact or int.Parse throw, and
            // that is not caught here.
            string[] record = File.Exists(file) ? File.ReadAllText(file).Trim().Split(';') : null;
            if (record == null || record.Length != 5)
                return (false, "No hay licencia registrada en este equipo.");

            DateTime dateExp = ParseDate(record[0]), dateVerify = ParseDate(record[1]), maxDateSeen = ParseDate(record[2]);
            int idChannel = int.Parse(record[3]);
            var (valid, message) = CheckLocal(dateExp, dateVerify, maxDateSeen, idChannel, record[4]);
            if (valid)
            {
                // DateTime.Now is read again, a moment after CheckLocal's reading, and is written
                // at second precision. Because GenerateHash also formats to seconds, re-reading
                // this date reproduces the same hash.
                DateTime newMaxDateSeen = DateTime.Now > maxDateSeen ? DateTime.Now : maxDateSeen;
                WriteLocalRecord(file, dateExp, dateVerify, newMaxDateSeen, idChannel, LicenseGuard.GenerateHash(dateExp, newMaxDateSeen, idChannel));
            }
            return (valid, message);
        }

        public void WriteLocalRecord(string file, DateTime dateExp, DateTime dateVerify, DateTime maxDateSeen, int idChannel, string hash)
        {
            // The field order must match the indexes CheckLocalRecord reads: expiry, verification,
            // last-seen, channel, hash.
            File.WriteAllText(file, string.Join(";", dateExp.ToString(DateFormat), dateVerify.ToString(DateFormat),
                maxDateSeen.ToString(DateFormat), idChannel, hash));
        }

        /// <summary>
        /// Accepts only the exact 14-digit yyyyMMddHHmmss form in invariant culture; any other text
        /// throws FormatException.
        /// </summary>
        private static DateTime ParseDate(string value) => DateTime.ParseExact(value, DateFormat, CultureInfo.InvariantCulture);

        public (DateTime, string) InitLicenseGuard(DateTime dateExp, int idChannel)
        {
            DateTime now = DateTime.Now;
            // Seeds the last-seen date with the current time. The returned hash validates only
            // when that same time, at second precision, is stored with the same expiry and
            // channel.
            string hash = LicenseGuard.GenerateHash(dateExp, now, idChannel);

            return (now, hash);
        }

    }
}
