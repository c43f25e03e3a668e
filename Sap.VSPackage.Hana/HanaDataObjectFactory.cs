using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sap.VSPackage.Hana
{
    /// <summary>
    /// Gives the provider its connection dialog: when a connection made inside Visual Studio is
    /// refused for its user or password, HanaConnection loads this class by name, calls
    /// CreateConnectionDialog2 and retries with the dialog's ConnectionString.
    /// </summary>
    public class HanaDataObjectFactory
    {
        /// <summary>
        /// Shows the connection dialog filled from connectionString; the dialog on OK, null on Cancel.
        /// </summary>
        public HanaConnectionDialog CreateConnectionDialog2(IWin32Window owner, string connectionString)
        {
            HanaConnectionDialog dialog = new HanaConnectionDialog(connectionString);
            if (dialog.ShowDialog(owner) == DialogResult.OK)
            {
                return dialog;
            }
            dialog.Dispose();
            return null;
        }
    }

    /// <summary>
    /// The package's connection control over the properties of a connection string, with OK and
    /// Cancel.
    /// </summary>
    public class HanaConnectionDialog : Form
    {
        private readonly HanaDataConnectionProperties _properties;

        public HanaConnectionDialog(string connectionString)
        {
            _properties = new HanaDataConnectionProperties(connectionString);
            HanaDataConnectionUIControl control = new HanaDataConnectionUIControl();
            control.Initialize(_properties);
            control.LoadProperties();
            Button ok = new Button { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(control.Width - 160, control.Bottom + 8) };
            Button cancel = new Button { Name = "cancelButton", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(control.Width - 80, control.Bottom + 8) };
            Controls.AddRange(new Control[] { control, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Text = Strings.GetString(Strings.Connection);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(control.Width, ok.Bottom + 8);
        }

        /// <summary> The connection string of what the dialog shows. </summary>
        public string ConnectionString
        {
            get { return _properties.ToFullString(); }
        }
    }
}
