using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Ralvenor.Infrastructure.Models;

namespace Ralvenor.Helpers
{
    /// <summary>
    /// Helper para leer definiciones de reportes a hoja de cálculo (.json o .xml)
    /// </summary>
    public class ExcelReportDefinitionReader
    {
        /// <summary>
        /// Lee la definición: XML si la extensión es .xml, JSON en otro caso
        /// </summary>
        public static ExcelReportDefinition ReadFromFile(string filePath)
        {
            try
            {
                if (Path.GetExtension(filePath).ToLower() == ".xml")
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        return (ExcelReportDefinition)new XmlSerializer(typeof(ExcelReportDefinition)).Deserialize(stream);
                    }
                }

                return JsonConvert.DeserializeObject<ExcelReportDefinition>(File.ReadAllText(filePath));
            }
            catch (Exception ex)
            {
                throw new Exception($"Error al leer la definición del reporte: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Devuelve los parámetros de la definición con su tipo de control
        /// </summary>
        public static List<ReportParameter> ConvertToReportParameters(ExcelReportDefinition definition)
        {
            foreach (var parameter in definition.Parameters)
            {
                parameter.ControlType = FastReportParameterReader.DetermineControlType(parameter.Name, parameter.DataType);
            }

            return definition.Parameters;
        }
    }
}
