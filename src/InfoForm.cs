using System;
using System.Windows.Forms;

namespace Dalvidor.Upgrade {
    public partial class InfoForm : Form {

        public InfoForm(MainForm mainForm) {
            InitializeComponent();
            // Centrata sulla form principale, che ne è la proprietaria.
            Owner = mainForm;
            LabelNome.Text = mainForm.DeviceName;
            LabelVersione.Text = String.Format("Versione programma {0}", mainForm.FileVersion);
        }
    }
}
