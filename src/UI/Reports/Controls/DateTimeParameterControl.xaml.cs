/*
 * Lets the user enter a date plus an hour and a minute, using a date picker and two text boxes
 * limited to 0–23 and 0–59. While the user types, TextChanged caps the value or strips non-digits;
 * on losing focus, the value is padded to two digits; the arrow buttons wrap around the range.
 * GetValue returns text as "yyyy-MM-dd HH:mm", as the date alone, or as an empty string.
 * GetDateTime always returns a DateTime and fills in missing parts with defaults.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ralvenor.UI.Reports.Controls
{
    public partial class DateTimeParameterControl : UserControl
    {
        public DateTimeParameterControl()
        {
            InitializeComponent();
            InitializeEvents();

            // The control shows the current date and time until SetDefaultDateTime or
            // SetDefaultValue overrides it.
            SetDefaultDateTime(DateTime.Now);


        }

        public void SetLabel(string label)
        {
            labelText.Text = label;
        }

        private void InitializeEvents()
        {
            // Validar entrada de hora
            hourTextBox.TextChanged += (s, e) => ValidateTimeInput(hourTextBox, 23);
            hourTextBox.LostFocus += (s, e) => FormatTimeInput(hourTextBox, 23);

            minuteTextBox.TextChanged += (s, e) => ValidateTimeInput(minuteTextBox, 59);
            minuteTextBox.LostFocus += (s, e) => FormatTimeInput(minuteTextBox, 59);
        }

        public void SetDefaultDateTime(DateTime dateTime)
        {
            datePicker.SelectedDate = dateTime.Date;
            hourTextBox.Text = dateTime.Hour.ToString("00");
            minuteTextBox.Text = dateTime.Minute.ToString("00");
        }

        public void SetDefaultValue(string defaultValue)
        {
            // Text that cannot be parsed falls back to today at 00:00, because DateTime.Today has
            // no time part.
            if (DateTime.TryParse(defaultValue, out DateTime dtmDefault))
            {
                SetDefaultDateTime(dtmDefault);
            }
            else
            {
                SetDefaultDateTime(DateTime.Today);
            }
        }

        public string GetValue()
        {
            if (datePicker.SelectedDate.HasValue)
            {
                string hourText = hourTextBox.Text;
                string minuteText = minuteTextBox.Text;

                // Hour "7" and minute "5" give "yyyy-MM-dd 07:05"; hour "99" is clamped to 23. If
                // either part is not a number, only the date is returned.
                if (int.TryParse(hourText, out int hour) && int.TryParse(minuteText, out int minute))
                {
                    hour = Math.Min(23, Math.Max(0, hour));
                    minute = Math.Min(59, Math.Max(0, minute));

                    DateTime combinedDateTime = datePicker.SelectedDate.Value.Date + new TimeSpan(hour, minute, 0);
                    return combinedDateTime.ToString("yyyy-MM-dd HH:mm");
                }
                else
                {
                    return datePicker.SelectedDate.Value.ToString("yyyy-MM-dd");
                }
            }

            return ""; // No hay valor seleccionado
        }

        public DateTime GetDateTime()
        {
            DateTime datePart = datePicker.SelectedDate ?? DateTime.Today;
            // Missing dates become today and unparsed parts become 0; parsed values are used as
            // they are, without the clamping that GetValue applies.
            int hour = int.TryParse(hourTextBox.Text, out int h) ? h : 0;
            int minute = int.TryParse(minuteTextBox.Text, out int m) ? m : 0;

            return new DateTime(datePart.Year, datePart.Month, datePart.Day, hour, minute, 0);
        }

        private void HourUpButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustTime(hourTextBox, 1, 0, 23);
        }

        private void HourDownButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustTime(hourTextBox, -1, 0, 23);
        }

        private void MinuteUpButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustTime(minuteTextBox, 1, 0, 59);
        }

        private void MinuteDownButton_Click(object sender, RoutedEventArgs e)
        {
            AdjustTime(minuteTextBox, -1, 0, 59);
        }

        /// <summary>
        /// Values wrap around the range: hour 23 plus 1 gives "00", and minute 00 minus 1 gives
        /// "59". Text that is not a number resets to the minimum.
        /// </summary>
        private void AdjustTime(TextBox textBox, int increment, int minValue, int maxValue)
        {
            if (int.TryParse(textBox.Text, out int value))
            {
                value += increment;
                if (value > maxValue) value = minValue; // Ciclo al principio
                else if (value < minValue) value = maxValue; // Ciclo al final
                textBox.Text = value.ToString("00");
            }
            else
            {
                textBox.Text = minValue.ToString("00"); // Si no hay texto válido, establecer el mínimo
            }
        }

        /// <summary>
        /// Empty text is allowed while typing. A value above the maximum is replaced by the
        /// maximum, so typing 75 into minutes gives "59". For input such as "1a", the digits "1"
        /// are kept if they are within range; if the remaining digits exceed the maximum, the text
        /// is left unchanged.
        /// </summary>
        private void ValidateTimeInput(TextBox textBox, int maxValue)
        {
            if (string.IsNullOrEmpty(textBox.Text)) return;

            if (int.TryParse(textBox.Text, out int value))
            {
                if (value > maxValue)
                {
                    textBox.Text = maxValue.ToString();
                    textBox.CaretIndex = textBox.Text.Length; // Mantener cursor al final
                }
            }
            else
            {
                // Si no es válido, remover caracteres no numéricos
                string filteredText = new string(textBox.Text.Where(char.IsDigit).ToArray());
                if (!string.IsNullOrEmpty(filteredText))
                {
                    if (int.TryParse(filteredText, out int filteredValue) &&
                        filteredValue <= maxValue)
                    {
                        textBox.Text = filteredText;
                    }
                }
                else
                {
                    // Setting Text raises TextChanged again, and "00" then parses as valid, so the
                    // handler does not loop.
                    textBox.Text = "00"; // Restaurar a un valor válido
                }
            }
        }

        /// <summary>
        /// Runs on LostFocus: empty text becomes "00", "7" becomes "07", "-3" becomes "00", and
        /// text that is not a number also becomes "00".
        /// </summary>
        private void FormatTimeInput(TextBox textBox, int maxValue)
        {
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "00";
                return;
            }

            if (int.TryParse(textBox.Text, out int value))
            {
                // Asegurarse de que el valor esté dentro del rango y se formatee correctamente
                if (value > maxValue) value = maxValue;
                else if (value < 0) value = 0;
                textBox.Text = value.ToString("00"); // Formato de dos dígitos
            }
            else
            {
                textBox.Text = "00"; // Si no es un número válido, restablecer a 00
            }
        }
    }

    /// <summary>
    /// Adds no data to EventArgs.
    /// </summary>
    public class SearchEventArgs : EventArgs
    {
    }
}
