using System;
using System.Data.SqlClient;
using System.IO;
using System.Collections.Generic;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Helper para leer parámetros de archivos RTM
    /// </summary>
    public class RtmParameterReader
    {
        /// <summary>
        /// Lee todos los parámetros de un archivo RTM
        /// </summary>
        /// <param name="rtmFilePath">Ruta del archivo RTM</param>
        /// <returns>Lista de parámetros del reporte</returns>
        public static List<ReportParameter> ReadParameters(string rtmFilePath)
        {
            // The RTM file is parsed line by line as plain text. A block starts at a line
            // beginning with "object" that contains "TppParameter" and ends at the first bare
            // "end" line, so a nested object's "end" closes it early. Blocks that never get a name
            // are dropped.
            var parameters = new List<ReportParameter>();

            try
            {
                string[] lines = File.ReadAllLines(rtmFilePath);
                ReportParameter currentParam = null;
                bool inParameterBlock = false;



                foreach (string line in lines)
                {
                    string trimmedLine = line.Trim();

                    // Detectar inicio de bloque de parámetro
                    if (trimmedLine.StartsWith("object", StringComparison.OrdinalIgnoreCase) &&
                        trimmedLine.Contains("TppParameter"))
                    {
                        inParameterBlock = true;
                        currentParam = new ReportParameter();
                    }
                    // Detectar fin de bloque
                    else if (inParameterBlock && trimmedLine.Equals("end", StringComparison.OrdinalIgnoreCase))
                    {
                        if (currentParam != null && !string.IsNullOrEmpty(currentParam.Name))
                        {
                            // Determinar el tipo de control basado en el nombre del parámetro
                            currentParam.ControlType = DetermineControlType(currentParam.Name);
                            parameters.Add(currentParam);
                        }
                        inParameterBlock = false;
                        currentParam = null;
                    }
                    // Leer propiedades dentro del bloque
                    else if (inParameterBlock && currentParam != null)
                    {
                        ProcessParameterProperty(trimmedLine, currentParam);
                    }
                }


            }
            catch (Exception ex)
            {
                // Any read or parse failure is rethrown wrapped with the original as
                // InnerException, and no partial list is returned.
                throw new Exception($"Error al leer parámetros del reporte RTM: {ex.Message}", ex);
            }

            return parameters;
        }

        /// <summary>
        /// Procesa una línea de propiedad del parámetro
        /// </summary>
        private static void ProcessParameterProperty(string line, ReportParameter parameter)
        {
            // Propiedades principales
            if (line.StartsWith("UserName", StringComparison.OrdinalIgnoreCase))
            {
                // Properties match by case-insensitive prefix, and the first matching branch wins.
                parameter.Name = ExtractValue(line);
            }
            else if (line.StartsWith("DataType", StringComparison.OrdinalIgnoreCase))
            {
                parameter.DataType = MapDataType(ExtractValue(line));
            }
            else if (line.StartsWith("Value", StringComparison.OrdinalIgnoreCase))
            {
                parameter.DefaultValue = ExtractValue(line);
            }
            else if (line.StartsWith("AutoSearchSettings.FieldAlias", StringComparison.OrdinalIgnoreCase))
            {
                string alias = ExtractValue(line);
                // A FieldAlias only names a parameter that has no name yet. A UserName line that
                // appears later still overwrites it.
                if (string.IsNullOrEmpty(parameter.Name))
                {
                    parameter.Name = alias;
                }
            }
            else if (line.StartsWith("LookupList.Strings", StringComparison.OrdinalIgnoreCase))
            {
                parameter.LookupListStrings = ExtractLookupListStrings(line);
            }
        }

        /// <summary>
        /// Extrae los strings del LookupList
        /// </summary>
        private static string ExtractLookupListStrings(string line)
        {
            // Formato: LookupList.Strings = ('clave=valor', 'clave2=valor2')
            int equalPos = line.IndexOf('=');
            // Only a list that opens and closes on the same line is read, and a '(' without ')'
            // gives an empty string. Only the outermost quotes are trimmed: "LookupList.Strings =
            // ('a=1', 'b=2')" gives "a=1', 'b=2".
            if (equalPos >= 0 && equalPos < line.Length - 1)
            {
                string value = line.Substring(equalPos + 1).Trim();
                
                // Si es un array, extraer el contenido
                if (value.StartsWith("("))
                {
                    int startParen = value.IndexOf('(');
                    int endParen = value.IndexOf(')');
                    if (endParen > startParen)
                    {
                        string arrayContent = value.Substring(startParen + 1, endParen - startParen - 1).Trim();
                        // Remover comillas simples
                        arrayContent = arrayContent.Trim().Trim('\'');
                        return arrayContent;
                    }
                }
                else
                {
                    // Valor simple
                    return value.Trim().Trim('\'');
                }
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Extrae el valor de una línea de propiedad
        /// </summary>
        private static string ExtractValue(string line)
        {
            int equalPos = line.IndexOf('=');
            // Everything after the first '=' is the value, so any later '=' survives. A line with
            // no '=', or ending in '=', gives an empty string. Quotes are stripped only when both
            // ends have one, so "UserName = 'Cliente'" gives "Cliente", and doubled quotes inside
            // are left as they are.
            if (equalPos >= 0 && equalPos < line.Length - 1)
            {
                string value = line.Substring(equalPos + 1).Trim();

                // Remover comillas simples
                if (value.StartsWith("'") && value.EndsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2);
                }

                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Mapea tipos de datos de RTM a tipos de C#
        /// </summary>
        private static string MapDataType(string rtmDataType)
        {
            Dictionary<string, string> dataTypeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "dtString", "System.String" },
                { "dtInteger", "System.Int32" },
                { "dtLongint", "System.Int64" },
                { "dtDouble", "System.Double" },
                { "dtBoolean", "System.Boolean" },
                { "dtDate", "System.DateTime" },
                { "dtTime", "System.DateTime" },
                { "dtDateTime", "System.DateTime" }
            };

            // The lookup ignores case, and any unknown or empty type falls back to System.String.
            // dtDate, dtTime and dtDateTime all map to System.DateTime.
            return dataTypeMap.ContainsKey(rtmDataType) ? dataTypeMap[rtmDataType] : "System.String";
        }

        /// <summary>
        /// Determina el tipo de control basado en el nombre del parámetro
        /// </summary>
        private static ParameterControlType DetermineControlType(string parameterName)
        {
            // Delegar a la función compartida para mantener consistencia
            return FastReportParameterReader.DetermineControlType(parameterName);
        }
    }
}
