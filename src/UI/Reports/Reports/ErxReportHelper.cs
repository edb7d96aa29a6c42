/*
 * Declares ErxReportHelper, whose only member is a parameterless constructor that does nothing, so
 * its instances hold no state.
 */
using FastReport;
using Newtonsoft.Json;
using System.Data.SqlClient;
using static System.Windows.Forms.VisualStyles.VisualStyleElement.Window;
using System.Windows;
using System.Windows.Forms;

namespace Ralvenor.UI.Reports.Reports
{
    public class ErxReportHelper
    {

        public ErxReportHelper()
        {
        }


    }


}
