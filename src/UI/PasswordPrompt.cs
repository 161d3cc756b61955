/*
 * Shows a small modal password dialog and returns what the user typed. The constructor builds all
 * controls in code. Ask shows the dialog over its owner and hands back the text only when it
 * closes with OK. The buttons' DialogResult values close the modal form without click handlers,
 * and AcceptButton and CancelButton map Enter and Escape to them.
 */
using System.Drawing;
using System.Windows.Forms;

namespace mirazo.UI
{
    /// <summary>
    /// Detay Modu için küçük şifre penceresi.
    /// </summary>
    internal sealed class PasswordPrompt : Form
    {
        /// <summary>
        /// Read by Ask after ShowDialog returns, while the form is still undisposed inside the
        /// using block.
        /// </summary>
        private readonly TextBox _txtPassword;

        private PasswordPrompt()
        {
            Text = "Detay Modu";
            Font = new Font("Segoe UI", 9F);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 110);

            Label lbl = new Label
            {
                Text = "Hata detaylarını görmek için şifreyi girin:",
                Location = new Point(12, 12),
                Size = new Size(276, 18)
            };
            // Masked input, capped at 32 characters.
            _txtPassword = new TextBox
            {
                Location = new Point(12, 36),
                Size = new Size(276, 23),
                UseSystemPasswordChar = true,
                MaxLength = 32
            };
            Button okButton = new Button
            {
                Text = "Tamam",
                DialogResult = DialogResult.OK,
                Location = new Point(132, 72),
                Size = new Size(75, 26)
            };
            Button cancelButton = new Button
            {
                Text = "İptal",
                DialogResult = DialogResult.Cancel,
                Location = new Point(213, 72),
                Size = new Size(75, 26)
            };

            Controls.AddRange(new Control[] { lbl, _txtPassword, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>Pencere OK'la kapanırsa girilen şifreyi döndürür; iptalde null.</summary>
        public static string Ask(IWin32Window owner)
        {
            using (PasswordPrompt form = new PasswordPrompt())
            {
                // OK with an empty box returns an empty string, not null; Cancel, Escape or the
                // close box return null.
                return (form.ShowDialog(owner) == DialogResult.OK) ? form._txtPassword.Text : null;
            }
        }
    }
}
