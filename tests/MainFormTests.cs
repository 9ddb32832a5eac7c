/*
 * Drives MainForm through its private fields, read by reflection under their exact names, and
 * checks what the form shows at start: the title, the sorted port list, the stored port restored
 * or replaced, and the checksum of the embedded program. It also checks that choosing a port
 * stores it, and what the Aiuto, Esci and Info items do. The last test feeds Programmer small HEX
 * texts and reads only the checksum it reports. Renaming a control or field in MainForm breaks
 * these tests at run time, not at build time.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Dalvidor.Upgrade.Properties;
using Xunit;

namespace Dalvidor.Upgrade.Tests {

    public class MainFormTests {

        [Fact]
        public void Start_ShowsTitlePortsChecksum_AndRestoresOrReplacesStoredPort() {
            // Two more ports in the list, whatever the machine has.
            using (new PortLink("/dev/ttyUSB8", "/nonexistent"))
            using (new PortLink("/dev/ttyUSB9", "/nonexistent")) {
                // The expected order is a current-culture sort, and the form's list must match it
                // item by item. Storing the last port makes a restored selection tell apart from a
                // default one on the first item.
                String[] ports = SerialPort.GetPortNames().OrderBy(p => p, StringComparer.CurrentCulture).ToArray();
                Ui.StoredPort = ports.Last();
                using (MainForm f = Ui.Start()) {
                    Assert.Equal(String.Format("Aggiornamento firmware {0} vers. {1}", Resources.Nome, Resources.Versione), f.Text);
                    ComboBox list = Ui.Get<ComboBox>(f, "ComboBoxPort");
                    Assert.Equal(ports, list.Items.Cast<String>());
                    Assert.Equal(ports.Last(), list.SelectedItem);
                    Assert.Equal(ports.Last(), f.SerialPort.PortName);
                    byte[] image = Ui.HexImage(Resources.Program);
                    // The checksum counts every byte of HexImage, including the 0xFF filler in
                    // gaps, keeps the low 16 bits and prints four uppercase hex digits. For
                    // example, a byte sum of 0x12345 shows as "Checksum: 2345".
                    String checksum = String.Format("{0:X4}", image.Sum(b => b) & 0xFFFF);
                    Assert.Equal("Checksum: " + checksum, Ui.Get<ToolStripStatusLabel>(f, "StatusLabelChecksum").Text);
                }

                // A stored port that is not in the list must give way to the first listed port,
                // and that port must be written back to the registry.
                Ui.StoredPort = "/dev/ttyGONE";
                using (MainForm f = Ui.Start()) {
                    Assert.Equal(ports[0], Ui.Get<ComboBox>(f, "ComboBoxPort").SelectedItem);
                    Assert.Equal(ports[0], Ui.StoredPort);
                }
            }
        }

        [Fact]
        public void ChoosingAPort_SetsTheSerialPortAndStoresIt() {
            using (new PortLink("/dev/ttyUSB8", "/nonexistent"))
            using (new PortLink("/dev/ttyUSB9", "/nonexistent"))
            using (MainForm f = Ui.Start()) {
                ComboBox list = Ui.Get<ComboBox>(f, "ComboBoxPort");
                // The two links guarantee at least two entries, so another port always exists.
                String other = list.Items.Cast<String>().First(p => !p.Equals(list.SelectedItem));
                list.SelectedItem = other;
                Assert.Equal(other, f.SerialPort.PortName);
                Assert.Equal(other, Ui.StoredPort);
            }
        }

        [Fact]
        public void Aiuto_ShowsTheInstructions_AndEsciClosesTheFormStoringThePort() {
            // No using block here, because Esci itself must dispose the form.
            MainForm f = Ui.Start();
            using (DialogWatcher w = new DialogWatcher(f)) {
                Ui.Get<ToolStripMenuItem>(f, "MnuInstruction").PerformClick();
                w.WaitForDialog();
                Assert.Equal("Istruzioni preliminari per l'aggiornamento firmware", w.Caption);
            }

            String selected = (String)Ui.Get<ComboBox>(f, "ComboBoxPort").SelectedItem;
            // The key is missing, as on a first run that found no serial port.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(Ui.RegistryPath);
            // Esci must write the selected port again, recreating the key deleted just above.
            Ui.Get<ToolStripMenuItem>(f, "MnuExit").PerformClick();
            Assert.True(f.IsDisposed);
            Assert.Equal(selected, Ui.StoredPort);
        }

        [Fact]
        public void Info_ShowsNameAndVersion_AndOkClosesIt() {
            using (MainForm f = Ui.Start()) {
                String texts = null;
                using (DialogWatcher w = new DialogWatcher(f, d => {
                    texts = String.Join("|", d.Controls.OfType<Label>().Select(l => l.Text));
                    d.Controls.OfType<Button>().Single().PerformClick();
                })) {
                    Ui.Get<ToolStripMenuItem>(f, "MnuInfo").PerformClick();
                    w.WaitForDialog();
                    Assert.Equal("Info", w.Caption);
                }
                Assert.Contains(f.DeviceName, texts);
                Assert.Contains(f.FileVersion, texts);
                Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), d => d is InfoForm);
            }
        }

        [Theory]
        [InlineData(":020000041D00DD\n0400000001020304F2\n:00000001FF", "N/D")]   // a line without ':'
        [InlineData(":020000021000EC\n:00000001FF", "N/D")]                        // segment address record
        [InlineData(":0400000300000000F9\n:00000001FF", "N/D")]                    // unknown record type
        [InlineData(":020000041FC01B\n:0400000001020304F2\n:00000001FF", "0000")] // data outside 0x1D00..0x1D08 left out
        public void HexRules(String hex, String checksum) {
            // Each case replaces the program buffer and reloads it. "N/D" is the checksum expected
            // for a rejected file, and "0000" the one for a file that is accepted but has no bytes
            // in range.
            using (MainForm f = Ui.Start()) {
                Programmer programmer = Ui.Get<Programmer>(f, "programmer");
                programmer.BufferProgram = System.Text.Encoding.ASCII.GetBytes(hex);
                programmer.LoadHexProgram();
                Assert.Equal(checksum, programmer.Checksum);
            }
        }
    }
}
