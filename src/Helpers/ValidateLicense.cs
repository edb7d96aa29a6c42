using System;
using System.Collections.Generic;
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
        public async Task<License> Validate(int id, string serial, string descrip)
        {
            using (var client = new HttpClient())
            {
                var url = $"http://licensing.example/api/GuardarLicencia?id_usuario={id}&codsistema=26&cliente={Uri.EscapeDataString(descrip ?? string.Empty)}&serial={Uri.EscapeDataString(serial ?? string.Empty)}&newversion=1";

                // Si se desea enviar datos en el body (opcional)
                var content = new StringContent(string.Empty, Encoding.UTF8, "application/json");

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

            return (true, $"Licencia válida. Vence: {dateExp:dd/MM/yyyy}. Días restantes: {(dateExp - realNow).Days}");
        }

        public (DateTime, string) InitLicenseGuard(DateTime dateExp, int idChannel)
        {
            DateTime now = DateTime.Now;
            string hash = LicenseGuard.GenerateHash(dateExp, now, idChannel);

            return (now, hash);
        }

    }
}
