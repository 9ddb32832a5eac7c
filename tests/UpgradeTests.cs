/*
 * Runs whole upgrades against board.py on a pseudo-terminal: it presses Aggiorna and reads the
 * caption of the closing message box and the status text noted at that moment. A successful run
 * must leave the board's flash output equal to the HexImage of the embedded program, and its data
 * output equal to the embedded data. Each error case must still leave Aggiorna enabled.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Dalvidor.Upgrade.Properties;
using Xunit;

namespace Dalvidor.Upgrade.Tests {

    /// <summary>
    /// Aggiorna and Interrompi against the board stand-in, through MainForm's list, buttons and messages.
    /// </summary>
    public class UpgradeTests {

        /// <summary>Chooses the port in the list, presses Aggiorna and closes the closing message.</summary>
        private static DialogWatcher Upgrade(MainForm f, String port, Action<Programmer> prepare = null) {
            // Selecting the item sets SerialPort.PortName, so it comes before prepare and the
            // click.
            Ui.Get<ComboBox>(f, "ComboBoxPort").SelectedItem = port;
            if (prepare != null)
                prepare(Ui.Get<Programmer>(f, "programmer"));
            // The watcher starts before the click so it catches the final message box. Disposing
            // it stops the timer, but the returned object keeps Caption and Status.
            DialogWatcher w = new DialogWatcher(f);
            Ui.Get<Button>(f, "ButtonUpgrade").PerformClick();
            w.WaitForDialog();
            w.Dispose();
            return w;
        }

        private static void AssertFlashHoldsTheImage(Board board) {
            byte[] flash = File.ReadAllBytes(board.FlashOut);
            byte[] image = Ui.HexImage(Resources.Program);
            Assert.True(flash.Length >= image.Length);
            // The flash may be longer than the image, and its tail must be all 0xFF. For example,
            // a 10-byte image in 16 bytes of flash needs bytes 10 to 15 at 0xFF.
            Assert.Equal(image.Concat(Enumerable.Repeat((byte)0xFF, flash.Length - image.Length)), flash);
        }

        [Fact]
        public void Aggiorna_WritesTheFirmwareAndTheData() {
            using (Board board = new Board())
            using (MainForm f = Ui.Start()) {
                // A successful upgrade ends with a message box whose caption is empty.
                Assert.Equal("", Upgrade(f, Board.Port).Caption);
                AssertFlashHoldsTheImage(board);
                Assert.Equal(Resources.Data, File.ReadAllBytes(board.DataOut));
            }
        }

        [Fact]
        public void Aggiorna_WithNoData_WritesTheFirmwareOnly() {
            using (Board board = new Board())
            using (MainForm f = Ui.Start()) {
                // With an empty data buffer nothing is sent for the data, so the board never
                // creates DataOut, which Board's constructor deleted.
                Assert.Equal("", Upgrade(f, Board.Port, p => p.BufferData = new byte[0]).Caption);
                AssertFlashHoldsTheImage(board);
                Assert.False(File.Exists(board.DataOut));
            }
        }

        [Theory]
        [InlineData(null, "ERRORE PORTA SERIALE", "Errore apertura porta.")]
        [InlineData("--boot-code 1234", "ERRORE DI TIMEOUT", "errore di timeout!")]
        [InlineData("--device-id 0x99", "ERRORE", "non riconosciuto!")]
        [InlineData("", "ERRORE", "File HEX non valido.", ":020000041D00DD\n:0400000300000000F9\n:00000001FF")]
        public void Aggiorna_ReportsEachError(String boardArgs, String caption, String statusEnd, String hex = null) {
            // In the null case the port is listed but points at a missing target, so opening it
            // fails. The other cases pass board.py arguments that trigger each error, or keep a
            // working board with a HEX text that has an unknown record type.
            using (boardArgs == null ? (IDisposable)new PortLink(Board.Port, "/nonexistent") : new Board(boardArgs))
            using (MainForm f = Ui.Start()) {
                DialogWatcher w = Upgrade(f, Board.Port, hex == null ? null : (Action<Programmer>)(p => p.BufferProgram = System.Text.Encoding.ASCII.GetBytes(hex)));
                Assert.Equal(caption, w.Caption);
                Assert.EndsWith(statusEnd, w.Status);
                Assert.True(Ui.Get<Button>(f, "ButtonUpgrade").Enabled);
            }
        }

        [Fact]
        public void Aggiorna_WhenTheBoardIsLostDuringTheData_ReportsAnError() {
            using (Board board = new Board())
            using (MainForm f = Ui.Start()) {
                // The board goes away once the port is open again at 115200 baud for the data.
                new Thread(() => {
                    // A background thread watches for the port being open at 115200 baud, then
                    // kills the board. The 60 s limit keeps the thread from spinning forever if
                    // that state never comes.
                    if (SpinWait.SpinUntil(() => f.SerialPort.BaudRate == 115200 && f.SerialPort.IsOpen, 60000))
                        board.Dispose();
                }) { IsBackground = true }.Start();
                Assert.Equal("ERRORE", Upgrade(f, Board.Port).Caption);
            }
        }

        [Fact]
        public void Interrompi_EndsAWaitingUpgrade_WhichHoldsTheFormAndThePort() {
            // The delayed power-on keeps the upgrade waiting on the "Accendere" prompt long enough
            // to test the locks.
            using (new PortLink("/dev/ttyUSB9", "/nonexistent"))
            using (new Board("--power-on-after 60"))
            using (MainForm f = Ui.Start()) {
                ComboBox list = Ui.Get<ComboBox>(f, "ComboBoxPort");
                list.SelectedItem = Board.Port;
                Button upgrade = Ui.Get<Button>(f, "ButtonUpgrade");
                upgrade.PerformClick();
                Ui.WaitFor(() => Ui.Get<ToolStripStatusLabel>(f, "StatusLabelDescrizione").Text.StartsWith("Accendere"));

                // While the upgrade runs, Close is refused and a new port choice is undone in both
                // the list and SerialPort.
                f.Close();
                Assert.False(f.IsDisposed);
                list.SelectedItem = "/dev/ttyUSB9";
                Assert.Equal(Board.Port, list.SelectedItem);
                Assert.Equal(Board.Port, f.SerialPort.PortName);

                // Interrompi must re-enable Aggiorna, stop Programmer, disable itself and close
                // the port.
                Ui.Get<Button>(f, "ButtonCancel").PerformClick();
                Ui.WaitFor(() => upgrade.Enabled && !Ui.Get<Programmer>(f, "programmer").IsRunning);
                Assert.False(Ui.Get<Button>(f, "ButtonCancel").Enabled);
                Assert.False(f.SerialPort.IsOpen);
            }
        }
    }
}
