using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Helper para ejecutar reportes desde archivos RTM
    /// </summary>
    public class RtmReportHelper
    {
        /// <summary>
        /// This is a native entry point resolved through the Windows DLL search path at first call,
        /// and a missing DLL throws DllNotFoundException there. Strings are marshalled as ANSI, the
        /// C# DllImport default. The returned pointer is ignored by GenerarReporte.
        /// </summary>
        [DllImport("PrnReports.dll", EntryPoint = "ImprimirRPT", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ImprimirRPT(
            string Connection,
            string Source,
            string Path,
            string Destination,
            string Value,
            string Parameters,
            string ParameterValue,
            string Operator,
            string View
        );

        /// <summary>
        /// Genera reporte desde un archivo RTM
        /// </summary>
        /// <param name="connectionString">Cadena de conexión SQL Server</param>
        /// <param name="reportPath">Ruta completa del archivo RTM</param>
        /// <param name="destino">Pantalla, PDF, Printer</param>
        /// <param name="parameters">Diccionario con los parámetros del reporte</param>
        /// <param name="source">Origen (3 = SQL Server por defecto)</param>
        /// <param name="value">Valor adicional</param>
        /// <param name="operador">Operador de comparación</param>

        public void GenerarReporte(
            string connectionString,
            string reportPath,
            string destino = "Pantalla",
            Dictionary<string, object> parameters = null,
            string source = "3",
            string value = "1",
            string operador = "=")
        {
            // Convertir parámetros del diccionario a formato compatible
            var cparams = ConvertirParametros(parameters);
            string Parameters = cparams.Paranames;     // para ImprimirRPT
            string ParameterValue = cparams.Paravalues; // para ImprimirRPT
            string Operator = cparams.Paraoperator;    // para ImprimirRPT

            // Only View is normalized; destino itself is passed through unchanged.
            string View = ObtenerViewPorDestino(destino);

            ImprimirRPT(connectionString, source, reportPath, destino, value, Parameters, ParameterValue, Operator, View);
        }

        /// <summary>
        /// Genera reporte en PDF desde un archivo RTM
        /// </summary>
        public void GenerarPdf(
            string connectionString,
            string reportPath,
            string outputPath = null,
            Dictionary<string, object> parameters = null,
            string source = "3",
            string value = "1")
        {
            GenerarReporte(connectionString, reportPath, "PDF", parameters, source, value, "=");
        }

        /// <summary>
        /// Convierte un diccionario de parámetros a los formatos Paranames, Paravalues y Paraoperator
        /// Formato: :Param1,:Param2 | 'Valor1','Valor2'
        /// </summary>
        public (string Paranames, string Paravalues, string Paraoperator) ConvertirParametros(Dictionary<string, object> parameters)
        {
            // With no parameters, each of the three lists is a single ",".
            if (parameters == null || parameters.Count == 0)
                return (",", ",", ",");

            StringBuilder paranamesBuilder = new StringBuilder();
            StringBuilder paravaluesBuilder = new StringBuilder();
            StringBuilder paraoperatorBuilder = new StringBuilder();

            int count = 0;
            // All three lists follow the same dictionary order, so position n in each refers to
            // the same parameter. For example, {Id: 5, Nombre: "a'b"} gives ":Id,:Nombre",
            // "5,'a''b'" and "=,=".
            foreach (var param in parameters)
            {
                paranamesBuilder.Append($":{param.Key}");

                // Formatear el valor (agregar comillas si es string)
                string valor = FormatearValorParametro(param.Value);
                paravaluesBuilder.Append(valor);

                // Operador de comparación
                paraoperatorBuilder.Append("=");

                if (++count < parameters.Count)
                {
                    paranamesBuilder.Append(",");
                    paravaluesBuilder.Append(",");
                    paraoperatorBuilder.Append(",");
                }
            }

            return (paranamesBuilder.ToString(), paravaluesBuilder.ToString(), paraoperatorBuilder.ToString());
        }

        /// <summary>
        /// Formatea un valor de parámetro para el paso a ImprimirRPT
        /// </summary>
        private string FormatearValorParametro(object valor)
        {
            // Strings get their embedded quotes doubled. Other types outside int, decimal, double
            // and float, such as long, bool or DateTime, are quoted through ToString without
            // doubling.
            if (valor == null)
                return "''";

            // Si es string, agregar comillas simples
            if (valor is string strValue)
                return $"'{strValue.Replace("'", "''")}'";

            // Si es número, no agregar comillas
            if (valor is int || valor is decimal || valor is double || valor is float)
                return valor.ToString();

            // Para otros tipos, agregar comillas por defecto
            return $"'{valor}'";
        }

        /// <summary>
        /// Determina el View basado en el destino especificado
        /// </summary>
        private string ObtenerViewPorDestino(string destino)
        {
            // Normalizar destino
            switch (destino?.ToLower())
            {
                // The result carries its own single quotes. Only "pdf", in any case, gives 'PDF',
                // and every other value, null included, gives 'Screen'.
                case "pantalla":
                    destino = "'Screen'"; break;
                case "printer":
                    destino = "'Screen'"; break;
                case "pdf":
                    destino = "'PDF'"; break;
                default:
                    destino = "'Screen'"; break;
            }
            return destino;
        }
    }
}
