/*
 * Edits local and roaming application settings: debug mode, task scheduler use, role logging and
 * the path to an external executable. The constructor loads the current values and looks the
 * executable up by file name when no path is stored. OK validates the path, writes both settings
 * stores and closes with a true result. The other handlers browse for the executable and delete
 * the cache folder.
 */
using SolbeTo.Internal;
using SolbeTo.Properties;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace SolbeTo.Views
{
    public partial class PendingChangesSettingsDialog
    {
        public PendingChangesSettingsDialog()
        {
            InitializeComponent();
            DebugMode.IsChecked = Settings.Default.SettingsDebugMode;
            AuthWithTaskScheduler.IsChecked = Settings.Default.TaskSchedulerAvailable;
            LogRoles.IsChecked = Settings.Default.LogRoles;

            if (String.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath))
            {
                var fn = FileHelpers.GetPathForExe("Iris.exe");
                IrisPath.Text = fn;
            }
            else
            {
                IrisPath.Text = RoamingSettings.Default.IrisBgPath;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // OK stays disabled while the save runs, and every way out of this block re-enables
            // it, including the early return on a bad path.
            using (ScopeExit.OnExitScope(() => OkButton.IsEnabled = true))
            {

                OkButton.IsEnabled = false;
                // The path is checked on disk only when none is stored or the text differs; an
                // unchanged stored path is saved again without an existence check.
                if (String.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath) ||
                    RoamingSettings.Default.IrisBgPath != IrisPath.Text)
                {
                    if (String.IsNullOrEmpty(IrisPath.Text) || !File.Exists(IrisPath.Text))
                    {
                        Error2.Visibility = Visibility.Visible;
                        return;
                    }
                }

                RoamingSettings.Default.IrisBgPath = IrisPath.Text;
                Settings.Default.SettingsDebugMode = DebugMode.IsChecked.GetValueOrDefault();
                Settings.Default.TaskSchedulerAvailable = AuthWithTaskScheduler.IsChecked.GetValueOrDefault();
                Settings.Default.LogRoles = LogRoles.IsChecked.GetValueOrDefault();

                Settings.Default.Save();
                RoamingSettings.Default.Save();
                // Setting DialogResult closes a window shown with ShowDialog, so no explicit Close
                // is needed here.
                DialogResult = true;
            }
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog report false and leaves every
            // setting unsaved.
            Close();
        }

        private void SettingsDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel_OnClick(this, null);
            }

            if (e.Key == Key.Return)
            {
                Ok_Click(this, null);
            }
        }

        private void SelectPath_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    DefaultExt = ".exe",
                    Filter = "Iris BG (*.exe)|*.exe"
                };
                // Browsing starts from the stored path, or from a folder under Program Files (x86)
                // when nothing is stored yet.
                openFileDialog.InitialDirectory = String.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath)
                    ? FileHelpers.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Difo")
                    : RoamingSettings.Default.IrisBgPath;

                var result = openFileDialog.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    IrisPath.Text = openFileDialog.FileName;
                    Error2.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception exception)
            {
                // Failures while browsing are shown in the same error text used for an invalid
                // path.
                Error2.Text = exception.Message;
                Error2.Visibility = Visibility.Visible;
            }

        }

        private void ClearCache_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cacheFolder = FileHelpers.GetCacheFolder();
                // Removes the cache folder and everything in it; if it is missing or locked, the
                // exception is swallowed and nothing is reported.
                Directory.Delete(cacheFolder, true);
            }
            catch
            {
                // ignored
            }
        }
    }
}
