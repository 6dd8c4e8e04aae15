/*
 * Collects either an activation code with its email, or a new user's details (institution, name,
 * email, comments and a licence count), in two panels of which one is visible at a time. The text
 * blocks that swap the panels decide which fields OK checks, because Ok_Click picks its path from
 * whether the new-user panel is visible. Each text property reads and writes its text box
 * directly, so the values live only in the controls. OK and Cancel both hide the window rather
 * than close it, leaving PressedOk and IsActivation to report the outcome.
 */
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Windows.Input;
using SolbeTo.Services;

namespace SolbeTo.Views
{
    public partial class InitialisationDialog
    {
        /// <summary>
        /// Starts in activation mode with a licence count of one; InitializeComponent must run
        /// first because the controls set here are created by it.
        /// </summary>
        public InitialisationDialog()
        {
            InitializeComponent();
            Licenses = 1;

            ActivationGrid.Visibility = Visibility.Visible;
            NewUserGrid.Visibility = Visibility.Collapsed;
        }
        
        /// <summary>
        /// user email address. 
        /// </summary>
        public string UserEmail { get => UserEmailTextBox.Text; set => UserEmailTextBox.Text = value; }

        public string UserName { get => UserNameTextBox.Text; set => UserNameTextBox.Text = value; }

        public string InstitutionName { get => InstitutionNameTextBox.Text; set => InstitutionNameTextBox.Text = value; }

        public string ActivationCode { get => ActivationCodeTextBox.Text; set => ActivationCodeTextBox.Text = value; }

        public string ActivationEmail { get => ActivationEmailTextBox.Text; set => ActivationEmailTextBox.Text = value; }

        /// <summary>
        /// final value (result) </summary>
        public bool PressedOk { get; set; }

        public string UserComments { get => UserCommentTextBox.Text; set => UserCommentTextBox.Text = value; }

        /// <summary>
        /// An empty up-down control reads as 0, so a cleared field yields zero licences instead of
        /// failing the cast.
        /// </summary>
        public int Licenses
        {
            get => LicensesUpDown.Value != null ? (int) LicensesUpDown.Value : 0;
            set => LicensesUpDown.Value = value;
        }

        /// <summary>
        /// Only the activation path of Ok_Click sets this, and only to true.
        /// </summary>
        public bool IsActivation { get; set; }

        private void Ok_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // New-user checks run in the order institution, name, email, then email format; the
            // first failure shows the warning, focuses that field where one is set, and returns,
            // so PressedOk is set only after every check passes. IsNullOrEmpty lets
            // whitespace-only text through.
            if (NewUserGrid.Visibility == Visibility.Visible)
            {
                Warning.Text = Properties.Resources.InitialWarning1;

                if (string.IsNullOrEmpty(InstitutionName))
                {
                    InstitutionNameTextBox.Focus();
                    Warning.Visibility = Visibility.Visible;
                    return;
                }

                if (string.IsNullOrEmpty(UserName))
                {
                    UserNameTextBox.Focus();
                    Warning.Visibility = Visibility.Visible;
                    return;
                }

                if (string.IsNullOrEmpty(UserEmail))
                {
                    UserEmailTextBox.Focus();
                    Warning.Visibility = Visibility.Visible;
                    return;
                }

                // A non-empty but malformed address replaces the generic warning with the second
                // message.
                if (!new EmailAddressAttribute().IsValid(UserEmail))
                {
                    Warning.Text = Properties.Resources.InitialWarning2;
                    Warning.Visibility = Visibility.Visible;
                    return;
                }

                PressedOk = true;

                Hide();

                return;
            }

            // Activation path: code, email, then email format, with the same early-return pattern.
            Warning.Text = Properties.Resources.InitialWarning1;

            if (string.IsNullOrEmpty(ActivationCode))
            {
                ActivationCodeTextBox.Focus();
                Warning.Visibility = Visibility.Visible;
                return;
            }

            if (string.IsNullOrEmpty(ActivationEmail))
            {
                ActivationEmailTextBox.Focus();
                Warning.Visibility = Visibility.Visible;
                return;
            }

            if (!new EmailAddressAttribute().IsValid(ActivationEmail))
            {
                Warning.Text = Properties.Resources.InitialWarning2;
                Warning.Visibility = Visibility.Visible;

                ActivationEmailTextBox.Focus();

                return;
            }

            IsActivation = true;
            PressedOk = true;
            Hide();
        }

        private void Cancel_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            PressedOk = false;
            Hide();
        }

        private void InitialisationDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }

        private void NoActivationCode_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ActivationGrid.Visibility = Visibility.Collapsed;
            NewUserGrid.Visibility = Visibility.Visible;
        }

        private void HaveActivationCode_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ActivationGrid.Visibility = Visibility.Visible;
            NewUserGrid.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The cast means this handler may only be attached to TextBlocks; any other sender throws.
        /// </summary>
        private void UIElement_OnMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.TextBlock) sender).Cursor = Cursors.Hand;
        }

        private void UIElement_OnMouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.TextBlock) sender).Cursor = Cursors.Arrow;
        }
    }
}
