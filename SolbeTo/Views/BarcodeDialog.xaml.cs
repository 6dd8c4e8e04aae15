/*
 * Shows the given text wrapped in asterisks and counts down five minutes before the window closes
 * itself, while empty input shows an error and starts no timer. SetBarcode sets up a Windows Forms
 * timer whose one-second ticks refresh the countdown text and stop the timer when the end time is
 * reached.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using SolbeTo.Properties;
using Timer = System.Windows.Forms.Timer;

namespace SolbeTo.Views
{
    public partial class BarcodeDialog: Window
    {

        public BarcodeDialog()
        {
            InitializeComponent();
        }

        private readonly Timer _timer = new Timer();
        private DateTime _endTime;
        public void SetBarcode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                Barcode.Text = string.Empty;
                Message.Text = SolbeTo.Properties.Resources.EmptyBarcodeError;
                return;
            }

                _timer.Tick += _timer_Tick;
                _timer.Interval = 1000;
                _endTime = DateTime.Now.AddMinutes(5);
            Barcode.Text = "*"+text+"*";
            // The resource format receives a line break and the minute count 5 as its arguments.
            Message.Text = string.Format(SolbeTo.Properties.Resources.ActivateDeviceMessage, Environment.NewLine, 5);
                _timer.Start();

        }

        private void _timer_Tick(object sender, EventArgs e)
        {
            var dif = _endTime - DateTime.Now;
            // The window closes only at zero whole minutes and no positive seconds, so 0:03 left
            // keeps ticking and 0:00 or less stops.
            if (dif.Minutes == 0 && dif.Seconds <= 0)
            {
                _timer.Stop();
                Close();
            }
            // Seconds are padded to two digits, so 4 minutes 7 seconds is shown as 4 and 07.
            CountDown.Text = string.Format(SolbeTo.Properties.Resources.ActivateDeviceCountdownFormat, dif.Minutes,
                dif.Seconds.ToString("D2"));
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            // This handler stops the countdown and does not close the window.
            _timer.Stop();
        }
    }
}
