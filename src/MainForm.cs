/*
 * Drives a firmware upgrade over a serial port from a single window. On load it creates the
 * Programmer, fills the port list and restores the last used port from the current user's registry
 * key. It then passes the program and data resources, baud rate and boot code to the Programmer
 * and shows its checksum. The Upgrade button starts the Programmer, which reports back through its
 * OnProgramming event. The handler moves each result onto the UI thread, shows a message and
 * resets the controls. While IsRunning is true, menu actions, port changes and closing the window
 * are refused.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO.Ports;

namespace Dalvidor.Upgrade {
    public partial class MainForm : Form {

        /// <summary>
        /// Set from the Nome resource in MainForm_Load; null until then.
        /// </summary>
        public String DeviceName;

        private Programmer programmer;

         public MainForm() {
            InitializeComponent();
        }

        private void MnuHelp_Click(object sender, EventArgs e) {

            // Menu actions are ignored while an upgrade runs.
            if (programmer.IsRunning)
                return; 

            // Both help items share this handler, and the sender tells them apart.
            ToolStripMenuItem m = (ToolStripMenuItem)sender;

            if (m == MnuInstruction) {

                String s = "Versione su BUS RS485:\n";
                s += "Collegare la scheda da aggiornare (spenta) al PC tramite cavo USB di programmazione.\n";
                s += "Cliccare sul pulsante Aggiorna e seguire le istruzioni a video.\n\n";

                s += "Versione Plug & play:\n";
                s += "Cliccare sul pulsante Aggiorna.\n";
                s += "Tenere premuto il pulsante sulla scheda per circa 4 secondi\n";
                s += "fino a quando si accende il led verde, quindi rilasciarlo\n";
                s += "per avviare l'aggiornarmento.";

                MessageBox.Show(s, "Istruzioni preliminari per l'aggiornamento firmware");
            }
            else if (m == MnuInfo) {
                InfoForm f = new InfoForm(this);
                f.ShowDialog();
            }
        }

        private void MainForm_Load(object sender, EventArgs e) {

            ProfessionalColorTable color = new ProfessionalColorTable();
            color.UseSystemColors = true;
            MnuMain.Renderer = new ToolStripProfessionalRenderer(color);

            // Created before any port is selected, because setting SelectedIndex or SelectedItem
            // below raises ComboBoxPort_SelectedIndexChanged, which reads programmer.IsRunning.
            programmer = new Programmer(this);

            DeviceName = Properties.Resources.Nome;
            String vers = Properties.Resources.Versione;
            Text = String.Format("Aggiornamento firmware {0} vers. {1}", DeviceName, vers);
            
            String[] ports = SerialPort.GetPortNames();

            if (ports.Length == 0) {

                Show();
                String msg = "Non vi sono porte seriali disponibili sul PC per eseguire l'aggiornamento firmware.\n";
                msg += "Installare una porta seriale prima di eseguire il programma.\n";
                msg += "Il programma verrà chiuso automaticamente.";
                MessageBox.Show(msg, "Attenzione");
                // Close does not end this method, so a placeholder COM1 entry is added to keep the
                // Items[0] reads below from throwing on an empty list.
                ComboBoxPort.Items.Add("COM1");
                ComboBoxPort.SelectedIndex = 0;
                Close();
            }
            else {
                for (int i = 0; i < ports.Length; i++)
                    ComboBoxPort.Items.Add(ports[i]);
            }


            String path = "Software\\Dalvidor\\Upgrade";
            // Opened writable, or created when missing, so the GetValue and SetValue calls below
            // always have a key.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(path, true);
            if(rk == null)
                rk = Registry.CurrentUser.CreateSubKey(path);

            String key = "ComPort";
            String comp = (String)rk.GetValue(key);
            if (comp == null) {
                comp = (String)ComboBoxPort.Items[0];
                rk.SetValue(key, comp);
            }

            // A saved port that is no longer present falls back to the first sorted item, which is
            // written back. For example, a saved COM5 with only COM1 and COM3 listed becomes COM1.
            bool b = false;
            for (int i = 0; i < ComboBoxPort.Items.Count; i++)
                if (comp.Equals(ComboBoxPort.Items[i])) {
                    b = true;
                }

            if (!b) {
                comp = (String)ComboBoxPort.Items[0];
                rk.SetValue(key, comp);
            }

            // Selecting the item also fires the selection handler, which sets the same port name
            // and registry value again.
            ComboBoxPort.SelectedItem = comp;
            serialPort.PortName = comp;
            rk.Close();


            // Cancel stays disabled until an upgrade is started.
            ButtonCancel.Enabled = false;
    
            programmer.OnProgramming += new ProgEventHandler(programmer_OnProgramming);
            programmer.BufferProgram = Properties.Resources.Program;
            programmer.BufferData = Properties.Resources.Data;
            programmer.Baudrate = Int32.Parse(Properties.Resources.Baudrate);

            String s = Properties.Resources.CodiceBoot;
            char[] codice = s.ToCharArray();
            // Each of the four characters becomes its digit value by subtracting '0' (0x30), so
            // "1800" gives {1, 8, 0, 0}. A string of any other length keeps this default array.
            byte[] boot_code = new byte[] { 1, 8, 0, 0};
            if (s.Length == 4) {
                for (int i = 0; i < 4; i++)
                    boot_code[i] = (byte)(codice[i] - 0x30);
            }
            programmer.BootCode = boot_code;

            // Runs after all buffers and settings above are assigned; Checksum is read only after
            // this call.
            programmer.LoadHexProgram();
            StatusLabelChecksum.Text = String.Format("Checksum: {0}", programmer.Checksum);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            // Closing is refused while an upgrade runs. Otherwise the selected port is saved, with
            // CreateSubKey opening the key or creating it.
            if (programmer.IsRunning) {
                e.Cancel = true;
                return;
            }

            String path = "Software\\Dalvidor\\Upgrade";
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(path);
            String key = "ComPort";
            String value = (String)ComboBoxPort.SelectedItem;
            rk.SetValue(key, value);
            rk.Close();
        }

        private void MnuOption_Click(object sender, EventArgs e) {

            if (programmer.IsRunning)
                return;

            ToolStripMenuItem m = (ToolStripMenuItem)sender;

            if (m == MnuExit)
                Close();
        }

        private void ComboBoxPort_SelectedIndexChanged(object sender, EventArgs e) {

            // During an upgrade the change is undone by reselecting the port in use. That
            // reselection raises this handler again, which returns here at once.
            if (programmer.IsRunning) {
                ComboBoxPort.SelectedItem = serialPort.PortName;
                return;
            }

            String s = (String)ComboBoxPort.SelectedItem;
            serialPort.PortName = s;

            String path = "Software\\Dalvidor\\Upgrade";
            // The port is saved only if the key already exists, since OpenSubKey returns null
            // otherwise.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey(path, true);
            String key = "ComPort";
            if (rk != null) {
                rk.SetValue(key, s);
                rk.Close();
            }
        }


        /// <summary>
        /// These setters write controls directly, so a caller on another thread must go through
        /// Invoke.
        /// </summary>
        public void SetText(String text) {
            StatusLabelDescrizione.Text = text;
        }

        public void AddText(String text) {
            StatusLabelDescrizione.Text += text;
        }

        public void SetValue(int value) {
            ProgressBarStatus.Value = value;
        }

        public void SetMaxValue(int value) {
            ProgressBarStatus.Maximum = value;
        }

        /// <summary>
        /// Raising Value past Maximum (200 unless SetMaxValue changed it) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void IncValue() {
            ProgressBarStatus.Value += 1;
        }

        public void DisableCancel() {
            ButtonCancel.Enabled = false;
            ProgressBarStatus.Style = ProgressBarStyle.Blocks;
        }

        /// <summary>
        /// Returns the controls to the idle state after any outcome: Upgrade enabled, Cancel
        /// disabled, and the bar empty in block style.
        /// </summary>
        private void InitUpgrade() {
            StatusLabelDescrizione.Text = "";
            ButtonUpgrade.Enabled = true;
            ButtonCancel.Enabled = false;
            ProgressBarStatus.Style = ProgressBarStyle.Blocks;
            ProgressBarStatus.Value = 0;
        }

        public SerialPort SerialPort {
            get { return serialPort; }
        }

        private void ButtonUpgrade_Click(object sender, EventArgs e) {

            // Marquee style shows activity without a known position. Cancel is enabled only after
            // Start returns.
            ProgressBarStatus.Style = ProgressBarStyle.Marquee;
            ProgressBarStatus.Value = 0;
            ButtonUpgrade.Enabled = false;
            StatusLabelDescrizione.Text = "";
            programmer.Start();
            ButtonCancel.Enabled = true;
        }

        private void MsgUpgradeOk() {
            MessageBox.Show("Aggiornamento firmware eseguito con successo.");
            InitUpgrade();
        }

        private void MsgUpgradeTimeout() {
            String msg = "Errore di timeout. Verificare la connessione del dispositivo al PC.";
            MessageBox.Show(msg, "ERRORE DI TIMEOUT", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            InitUpgrade();
        }

        private void MsgUpgradeError() {
            MessageBox.Show("Si è verificato un errore durante l'aggiornamento del firmware.", "ERRORE", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            InitUpgrade();
        }

        private void MsgUpgradePortError() {
            String s = "Errore apertura porta. La porta seriale è già in uso da un'altra applicazione ";
            s += "oppure non è presente nel sistema.";
            MessageBox.Show(s, "ERRORE PORTA SERIALE", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            InitUpgrade();
        }

        private void programmer_OnProgramming(object sender, ProgEventArgs e) {

            // Invoke runs each method on the form's UI thread and waits for it to finish, so the
            // message box appears there. Any result not listed here only resets the controls.
            if (e.TypeResult == TYPE_RESULT.Ok) {
                Invoke(new DelegateVoidParameter(MsgUpgradeOk));
            } 
            else if(e.TypeResult == TYPE_RESULT.PortError) {
                Invoke(new DelegateVoidParameter(MsgUpgradePortError));
            }
            else if (e.TypeResult == TYPE_RESULT.TimeoutError) {
                Invoke(new DelegateVoidParameter(MsgUpgradeTimeout));
            }
            else if (e.TypeResult == TYPE_RESULT.Error) {
                Invoke(new DelegateVoidParameter(MsgUpgradeError));
            }
            else {
                Invoke(new DelegateVoidParameter(InitUpgrade));
            }
        }

        private void ButtonCancel_Click(object sender, EventArgs e) {
            // Interrupt is requested only while the Programmer reports that it is running.
            if (programmer.IsRunning)
                programmer.Interrupt();
        }

        /// <summary>
        /// Version of the running assembly as four dot-separated numbers, such as 1.0.0.0.
        /// </summary>
        public String FileVersion {
            get {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }
    }
}
