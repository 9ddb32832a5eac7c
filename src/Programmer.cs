#define DBG

namespace Dalvidor.Upgrade
{
    using System;
    using System.IO.Ports;
    using System.IO;
    using System.Collections;
    using System.Globalization;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Programming manager with bootloader.
    /// </summary>
    class Programmer
    {
        /// <summary>
        /// Struct. Programming Device description
        /// </summary>
        private struct sDevice
        {
            public int ID;
            public string Name;
            public int MemorySize;

            public sDevice(int id, string name)
            {
                this.ID = id;
                this.Name = name;
                this.MemorySize = 0;
            }
        }

        /// <summary>
        /// Type. Programming connection state.
        /// </summary>
        public enum StatoConnessione
        {
            StandBy,
            Timeout,
            WaitRxData,
            Error,
            None
        };


        private const byte STX = 0x55;
        private const byte ETX = 0x04;
        private const byte DLE = 0x05;

        /// <summary>
        /// Bootloader - Lista dispositivi
        /// </summary>
        private Hashtable DeviceList;
        private StatoConnessione iStato;
        private System.Threading.Timer Timer;

        /// <summary>
        /// Programming - Nome del file HEX
        /// </summary>
        public string FileName;

        /// <summary>
        /// Programming - Buffer codice documento
        /// </summary>
        private byte[] Buffer;
        /// <summary>
        /// Programming - Dati binari da programmare dopo il firmware.
        /// </summary>
        public byte[] BufferData;

        /// <summary>
        /// Programming - Programma per aggiornamento
        /// </summary>
        public byte[] BufferProgram;
        /// <summary>
        /// Programming - Contenuto esclusiva istruzione Boot aggiornamento.
        /// </summary>
        public byte[] BootCode;

        /// <summary>
        /// Programming - Massimo indirizzo di programmazione.
        /// </summary>
        private int MaxByteCount;

        /// <summary>
        /// Variabile di stato comunicazione seriale
        /// </summary>
        private StringBuilder sbRisposta;
        /// <summary>
        /// Device programmato.
        /// </summary>
        private sDevice Device;

        /// <summary>
        /// Abilita/Disabilita verifica dopo scrittura.
        /// </summary>
        public bool VerifyEnabled;

        /// <summary>
        /// Velocità di comunicazione
        /// </summary>
        public int Baudrate;

        /// <summary>
        /// Necessario per eseguire chiamate Delegate su form principale.
        /// </summary>
        MainForm MainForm;

        /// <summary>
        /// Thread programmazione.
        /// </summary>
        System.Threading.Thread tr;

        /// <summary>
        /// True se programmazione in corso.
        /// </summary>
        private bool Running;

        /// <summary>
        /// True se programmazione interrotta da utente.
        /// </summary>
        private bool Interrupted;

        /// <summary>
        /// Evento: programmazione
        /// </summary>
        public event ProgEventHandler OnProgramming;

        public Programmer(MainForm mainForm)
        {
            MainForm = mainForm;
            // Inizializza i timer
            this.Timer = new System.Threading.Timer(new TimerCallback(TimerProc));
            this.Timer.Change(Timeout.Infinite, 1000);
            // Default bootloader.
            this.Baudrate = 38400;
            this.FileName = "";
            this.BootCode = new byte[] { 0x01, 0x08, 0x00, ETX };
            // Variabili di stato comunicazione seriale
            this.sbRisposta = new StringBuilder();
            // Default: verifica firmware attiva.
            this.VerifyEnabled = true;
            // Lista device
            this.InitDeviceList();
            this.Device = new sDevice(0, (string)this.DeviceList[0]);
        }

        /// <summary>
        /// Avvia l'aggiornamento del programma in modalità asincrona.
        /// </summary>
        public void Start()
        {
            tr = new Thread(new ThreadStart(FullUpgrade));
            tr.Start();
        }

        /// <summary>
        /// Interrompe l'aggiornamento prima della sua conclusione.
        /// </summary>
        public void Interrupt()
        {
            Interrupted = true;
        }


        /// <summary>
        /// Aggiornamento del firmware quasi completo con solo reset iniziale.
        /// </summary>
        private void FullUpgrade()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
           
            this.Device.ID = 0;
            this.Device.Name = (string)this.DeviceList[0];
            this.Device.MemorySize = 0;
           
            Running = true;
            Interrupted = false;
            LoadHexProgram();
            // Con un file HEX non valido il dispositivo non viene toccato.
            if (Buffer == null)
            {
                MainForm.Invoke(par_SetText, "File HEX non valido.");
                if (OnProgramming != null)
                    OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Error, "File HEX non valido."));
                Running = false;
                return;
            }

            if (!MainForm.SerialPort.IsOpen)
            {
                try
                {
                    MainForm.SerialPort.BaudRate = this.Baudrate;
                    MainForm.Invoke(par_SetText, "Apertura porta... ");
                    MainForm.SerialPort.Open();
                    MainForm.Invoke(par_AddText, "fatto!");
                }
                catch (Exception)
                {
                    MainForm.Invoke(par_SetText, "Errore apertura porta.");
                    if (OnProgramming != null)
                    {
                        OnProgramming(this, new ProgEventArgs(TYPE_RESULT.PortError, "Errore apertura porta."));
                    }
                }
            }
            if (MainForm.SerialPort.IsOpen)
            {
                MainForm.SerialPort.DiscardInBuffer();
                try
                {
                    if (this.InitDevice() == true)
                    {
                        if (Interrupted)
                        {
                            MainForm.SerialPort.Close();
                            while (MainForm.SerialPort.IsOpen);
                            if (OnProgramming != null)
                            {
                                OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Interrupt));
                                Running = false;
                                return;
                            }
                        }

                        if ((ReadVersion() == true) &&
                            (EraseDevice() == true) &&
                            (WriteDevice() == true) &&
                            (VerifyDevice() == true) &&
                            (EndProgramming() == true))
                        {
                            ResetDevice();

                            // AMICA WEB.
                            if (BufferData.Length > 0)
                            {
                                MainForm.Invoke(par_SetText, "Attendere...");

                                MainForm.SerialPort.Close();

                                MainForm.SerialPort.BaudRate = 115200;
                                LoadBinData();
                                Thread.Sleep(4000);

                                MainForm.SerialPort.Open();
                                Thread.Sleep(1000);

                                if ((EraseMessage() == true) &&
                                    (ProgrammingMessage() == true) &&
                                    (SetLockMessage() == true))
                                {
                                    MainForm.SerialPort.Close();
                                    while (MainForm.SerialPort.IsOpen);
                                    if (OnProgramming != null)
                                    {
                                        OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Ok));
                                    }

                                    Running = false;
                                    return;
                                }
                            }

                            // no AMICA WEB.
                            // Programma per AMICA1G, TOUCHLìGG, AMICA2G.
                            else
                            {
                                MainForm.SerialPort.Close();
                                while (MainForm.SerialPort.IsOpen);
                                if (OnProgramming != null)
                                {
                                    OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Ok));
                                }

                                Running = false;
                                return;
                            }                            
                        }
                    }
                    MainForm.SerialPort.Close();
                    while (MainForm.SerialPort.IsOpen);
                    if (OnProgramming != null)
                    {
                        if (iStato == StatoConnessione.Timeout)
                            OnProgramming(this, new ProgEventArgs(TYPE_RESULT.TimeoutError));
                        else
                            OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Error));
                    }
                }
                catch (System.Threading.ThreadAbortException)
                {
                    if (MainForm.SerialPort.IsOpen)
                        MainForm.SerialPort.Close();

                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Interrupt, "Operazione interrotta!"));

                }
                catch (Exception)
                {
                    if (MainForm.SerialPort.IsOpen)
                        MainForm.SerialPort.Close();

                    MainForm.Invoke(par_SetText, "Si è verificato un errore durante la programmazione.");
                    if (OnProgramming != null)
                        OnProgramming(this, new ProgEventArgs(TYPE_RESULT.Error, "Errore durante la programmazione"));


                }
                finally
                {
                    Running = false;
                }
            }
            Running = false;
        }


        /// <summary>
        /// Funzione inizializzazione device
        /// </summary>
        /// <returns></returns>
        private bool InitDevice()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            DelegateVoidParameter par_DisableCancel = new DelegateVoidParameter(MainForm.DisableCancel);
            if (MainForm.SerialPort.IsOpen)
            {
                string input;
                byte[] buffer;
                int i;
                try
                {
#if DBG
                    Console.WriteLine();
                    Console.WriteLine("Accendere la scheda da aggiornare.");
                    Console.WriteLine();
                    Console.Write("Attesa inizializzazione...   ");
#endif
                    MainForm.Invoke(par_SetText, "Accendere la scheda da aggiornare o premere il pulsante sulla scheda... ");
                    iStato = StatoConnessione.WaitRxData;
                    Timer.Change(60000, Timeout.Infinite);
                    while ((iStato == StatoConnessione.WaitRxData) && (!Interrupted))
                    {
                        MainForm.SerialPort.Write("U");
                        Thread.Sleep(100);
                        if (MainForm.SerialPort.BytesToRead > 0)
                        {
                            input = MainForm.SerialPort.ReadExisting();
                            if (input.Equals("U"))
                            {
                                MainForm.SerialPort.DiscardInBuffer();
                                MainForm.Invoke(par_DisableCancel);
                                MainForm.Invoke(par_SetText, "Attesa inizializzazione... ");
                                Thread.Sleep(100);
                                buffer = new byte[] { 0x0A, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 };
                                for (i = 0; i < 4; i++)
                                    buffer[7 - i] = this.BootCode[i];
                                SendPacket(buffer, 8);
                                buffer = GetPacket(3);
                                if (buffer != null)
                                {
                                    if (buffer[0] == 0x0A)
                                    {
                                        iStato = StatoConnessione.StandBy;
#if DBG
                                        Console.WriteLine("fatto!");
#endif
                                        MainForm.Invoke(par_AddText, "fatto!");
                                        return true;
                                    }
                                    else
                                        throw new Exception();
                                }
#if DBG
                                Console.WriteLine("errore di timeout!");
#endif
                                MainForm.Invoke(par_AddText, "errore di timeout!");
                                return false;
                            }
                        }
                    }
                    if (Interrupted)
                    {
                        MainForm.Invoke(par_AddText, "interrotto!");
                        return true;
                    }
#if DBG
                    Console.WriteLine("errore di timeout!");
#endif
                    MainForm.Invoke(par_AddText, "errore di timeout!");
                    return false;
                }
                catch (Exception e)
                {
                    MainForm.Invoke(par_AddText, "errore durante l'inizializzazione!");
#if DBG
                    Console.WriteLine("errore durante l'inizializzazione.");
                    Console.WriteLine(e.Message);
#endif
                    return false;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Lettura Device-ID e Versione bootloader
        /// </summary>
        /// <returns></returns>
        private bool ReadVersion()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            if (MainForm.SerialPort.IsOpen)
            {
#if DBG
                Console.WriteLine();
                Console.Write("Lettura Device ID...   ");
#endif
                MainForm.Invoke(par_SetText, "Lettura Target Device ID... ");
                MainForm.SerialPort.DiscardInBuffer();
                Thread.Sleep(10);
                byte[] buffer = new byte[] { 0x09, 0x00, 0x02, 0x00 };
                SendPacket(buffer, buffer.Length);
                buffer = GetPacket(13);
                if (buffer != null)
                {
                    int Id = buffer[6];

                    if (DeviceList.Contains(Id))
                    {
                        this.Device.ID = Id;
                        this.Device.Name = (string)DeviceList[Id];
                        this.Device.MemorySize = BytesToInt(buffer);
                        string s = string.Format("{0} BL ver.{1}.{2}", this.Device.Name, buffer[4], buffer[5]);
                        MainForm.Invoke(par_AddText, s);
                        return true;
                    }
                    MainForm.Invoke(par_AddText, "non riconosciuto!");
#if DBG
                    Console.WriteLine("ID non riconosciuto!");
#endif
                    return false;
                }
#if DBG
                Console.WriteLine("errore di timeout!");
#endif
                MainForm.Invoke(par_AddText, "errore di timeout!");
                return false;
            }
            return false;
        }


        /// <summary>
        /// Cancellazione Flash Memory Device
        /// </summary>
        /// <returns></returns>
        private bool EraseDevice()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            if (MainForm.SerialPort.IsOpen)
            {
                MainForm.Invoke(par_SetText, "Cancellazione... ");
                MainForm.SerialPort.DiscardInBuffer();
                Thread.Sleep(10);
                byte[] buffer;
                buffer = new byte[] { 0x03, 0x00, 0x01, 0x00 };
                SendPacket(buffer, buffer.Length);
                buffer = GetPacket(3, 6000);
                if (buffer != null)
                {
                    if (buffer[0] == 0x03)
                    {
                        MainForm.Invoke(par_AddText, "fatto!");
                        return true;
                    }
                    MainForm.Invoke(par_AddText, "errore!");
                    return false;

                }
                MainForm.Invoke(par_AddText, "errore di timeout!");
                return false;
            }
            return false;
        }


        /// <summary>
        /// Funzione scrittura flash memory device
        /// </summary>
        /// <returns></returns>
        private bool WriteDevice()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            DelegateIntParameter par_SetMaxValue = new DelegateIntParameter(MainForm.SetMaxValue);
            DelegateIntParameter par_SetValue = new DelegateIntParameter(MainForm.SetValue);
            DelegateVoidParameter par_IncValue = new DelegateVoidParameter(MainForm.IncValue);

            MainForm.Invoke(par_SetText, "Aggiornamento firmware... ");
            // vect_size: multiplo di quattro.
            int vect_size = (MaxByteCount & ~0x03) + 4;
            if (vect_size > this.Device.MemorySize)
            {
                MainForm.Invoke(par_AddText, "errore di overflow!");
                return false;
            }
            int MSSize = 512;
            int Index = 0;
            byte[] buffer;
            int TxLen, i;
            long Address;
            int max = vect_size / MSSize + 1;
            MainForm.Invoke(par_SetMaxValue, max);
            MainForm.Invoke(par_SetValue, 0);
            while (vect_size > 0)
            {
                TxLen = vect_size - MSSize;
                if (TxLen <= 0)
                    TxLen = vect_size;
                else
                    TxLen = MSSize;

                buffer = new byte[TxLen + 8];
                buffer[0] = 0x02;
                buffer[1] = 0x00;
                buffer[2] = (byte)((TxLen / 4) & 0xFF);
                buffer[3] = (byte)((TxLen / 4) >> 8 & 0xFF);
                Address = 0x9D000000 + Index * MSSize;
                buffer[4] = (byte)(Address & 0xFF);
                buffer[5] = (byte)(Address >> 8 & 0xFF);
                buffer[6] = (byte)(Address >> 16 & 0xFF);
                buffer[7] = (byte)(Address >> 24 & 0xFF);
                bool blank = true;
                for (i = 0; i < TxLen; i++)
                {
                    buffer[i + 8] = Buffer[i + Index * MSSize];
                    if (buffer[i + 8] != 0xFF)
                        blank = false;
                }
                if (blank)
                {
                    buffer[0] = 0x22;
                    SendPacket(buffer, 8);
                }
                else
                {
                    SendPacket(buffer, buffer.Length);
                }
                buffer = GetPacket(3);
                if (buffer == null)
                {
                    MainForm.Invoke(par_AddText, "errore di timeout!");
                    return false;
                }
                if (((buffer[0] == 0x02) && (!blank)) || ((buffer[0] == 0x22) && (blank)))
                {
                    MainForm.Invoke(par_IncValue);
                    vect_size -= TxLen;
                    Index++;
                }
                else
                {
                    MainForm.Invoke(par_AddText, "errore!");
                    return false;
                }
            }
            MainForm.Invoke(par_SetValue, max);
            MainForm.Invoke(par_AddText, "fatto!");
            return true;
        }

        /// <summary>
        /// Funzione verifica dati memoria flash.
        /// </summary>
        /// <returns></returns>
        private bool VerifyDevice()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            DelegateIntParameter par_SetMaxValue = new DelegateIntParameter(MainForm.SetMaxValue);
            DelegateIntParameter par_SetValue = new DelegateIntParameter(MainForm.SetValue);
            DelegateVoidParameter par_IncValue = new DelegateVoidParameter(MainForm.IncValue);
            if (this.VerifyEnabled == false)
                return true;
            MainForm.Invoke(par_SetText, "Verifica nuovo firmware... ");
            int vect_size = (MaxByteCount & ~0x03) + 4;
            if (vect_size > this.Device.MemorySize)
            {
                MainForm.Invoke(par_AddText, "errore di overflow!");
                return false;
            }
            int MSSize = 512;
            int Index = 0;
            byte[] buffer;
            int TxLen, i;
            long Address;
            int max = vect_size / MSSize + 1;
            MainForm.Invoke(par_SetMaxValue, max);
            MainForm.Invoke(par_SetValue, 0);
            while (vect_size > 0)
            {
                TxLen = vect_size - MSSize;
                if (TxLen <= 0)
                    TxLen = vect_size;
                else
                    TxLen = MSSize;

                buffer = new byte[] { 0x01, 0x00, 0x00, 0x00, 0x9D, 0x00, 0x00, 0x00 };
                buffer[2] = (byte)((TxLen / 4) & 0xFF);
                buffer[3] = (byte)((TxLen / 4) >> 8 & 0xFF);

                Address = 0x9D000000 + Index * MSSize;
                buffer[4] = (byte)(Address & 0xFF);
                buffer[5] = (byte)(Address >> 8 & 0xFF);
                buffer[6] = (byte)(Address >> 16 & 0xFF);
                buffer[7] = (byte)(Address >> 24 & 0xFF);
                SendPacket(buffer, 8);
                buffer = GetPacket(TxLen + 8 + 1);
                if (buffer == null)
                {
                    MainForm.Invoke(par_AddText, "errore di timeout!");
                    return false;
                }
                if (buffer[0] != 0x01)
                {
                    MainForm.Invoke(par_AddText, "errore!");
                    return false;
                }
                for (i = 0; i < TxLen; i++)
                {
                    if (buffer[i + 8] != Buffer[i + Index * MSSize])
                    {
                        Address = 0x9D000000 + (i + Index * MSSize);
                        MainForm.Invoke(par_AddText, string.Format("errore indirizzo {0}!", Address.ToString()));
                        return false;
                    }
                }
                MainForm.Invoke(par_IncValue);
                vect_size -= TxLen;
                Index++;
            }
            MainForm.Invoke(par_SetValue, max);
            MainForm.Invoke(par_AddText, "fatto!");
            return true;
        }

        /// <summary>
        /// Funzione fine aggiornamento.
        /// </summary>
        /// <returns></returns>
        private bool EndProgramming()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            MainForm.Invoke(par_SetText, "Fine aggiornamento... ");
            Thread.Sleep(10);
            int vect_size = (MaxByteCount & ~0x03) + 4;
            byte[] buffer = new byte[] { 0x08, 0x00, 0x01, 0x01, (byte)(vect_size & 0xFF), (byte)(vect_size >> 8 & 0xFF), (byte)(vect_size >> 16 & 0xFF), 0x00 };
            SendPacket(buffer, buffer.Length);
            buffer = GetPacket(3);
            if (buffer != null)
            {
                if (buffer[0] == 0x08)
                {
                    MainForm.Invoke(par_AddText, "fatto!");
                    return true;
                }
                MainForm.Invoke(par_AddText, "errore!");
#if DBG
                Console.WriteLine("errore!");
#endif
                return false;
            }
#if DBG
            Console.WriteLine("errore di timeout!");
#endif
            MainForm.Invoke(par_AddText, "errore di timeout!");
            return false;
        }

        /// <summary>
        /// Reset Device.
        /// </summary>
        private void ResetDevice()
        {
            Thread.Sleep(10);
            byte[] buffer = new byte[6];
            for (int i = 0; i < buffer.Length; i++)
                buffer[i] = 0x00;
            SendPacket(buffer, buffer.Length);
        }

        /// <summary>
        /// Timer Thread
        /// </summary>
        /// <param name="state"></param>
        private void TimerProc(object state)
        {
            Timer.Change(Timeout.Infinite, 1000);
            iStato = StatoConnessione.Timeout;
        }

        private void LoadBinData()
        {
            BinaryReader br = new BinaryReader(new MemoryStream(BufferData));
            Buffer = new byte[BufferData.Length + 6];
            br.Read(Buffer, 6, BufferData.Length);
            br.Close();
            
            // Indirizzo di partenza.
            string temp = string.Format("{0:x6}", 0).ToUpper();
            temp = new string(new char[]{temp[4], temp[5], temp[2], temp[3], temp[0], temp[1]});    // il dato viene invertito.
            byte[]vettore = GetArrayFromHex(temp);
            vettore.CopyTo(Buffer, 0);

            // Numero di byte.
            temp = string.Format("{0:x6}", BufferData.Length).ToUpper();
            temp = new string(new char[] { temp[4], temp[5], temp[2], temp[3], temp[0], temp[1] });    // il dato viene invertito.
            vettore = GetArrayFromHex(temp);
            vettore.CopyTo(Buffer, 3);
        }

        /// <summary>
        /// Converte una stringa esadecimale in un vettore di byte
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        private byte[] GetArrayFromHex(string hexString)
        {
            byte[] b = new byte[(hexString.Length / 2)];
            for (int i = 0; i < (hexString.Length / 2); i++)
            {
                b[i] = byte.Parse(hexString.Substring(2 * i, 2), NumberStyles.AllowHexSpecifier);
            }
            return b;
        }


        public void LoadHexProgram()
        {
            int ExtAddress = 0;
            Buffer = new byte[0x82000];
            int i, address;

            for (i = 0; i < Buffer.Length; i++)
                Buffer[i] = 0xFF;
            MaxByteCount = 0;

            StreamReader sr = new StreamReader(new MemoryStream(BufferProgram));
            try
            {
                string input;
                int bCount, Offset, rType;
                while ((input = sr.ReadLine()) != null)
                {
                    input = input.Trim();
                    if (input.Length > 0)
                    {
                        if (input.StartsWith(":"))
                        {
                            bCount = byte.Parse(input.Substring(1, 2), NumberStyles.HexNumber);
                            Offset = (byte.Parse(input.Substring(3, 2), NumberStyles.HexNumber) * 0x100);
                            Offset += byte.Parse(input.Substring(5, 2), NumberStyles.HexNumber);
                            rType = byte.Parse(input.Substring(7, 2), NumberStyles.HexNumber);
                            switch ((RecordTypes)rType)
                            {
                                case RecordTypes.RecordTypes_Data:
                                    if ((ExtAddress >= 0x1D00) && (ExtAddress <= 0x1D08))
                                    {
                                        address = (ExtAddress << 16) + (Offset & 0xFFFF);
                                        for (i = 0; i < bCount; i++)
                                            Buffer[address - 0x1D000000 + i] = byte.Parse(input.Substring(9 + (2 * i), 2), NumberStyles.HexNumber);
                                        address = address + bCount;
                                        if ((address - 0x1D000000) > MaxByteCount)
                                            MaxByteCount = (address - 0x1D000000);
                                    }
                                    break;
                                case RecordTypes.RecordTypes_EndOfFile:
                                    break;
                                case RecordTypes.RecordTypes_ExtendedAddress:
                                    ExtAddress = (byte.Parse(input.Substring(9, 2), NumberStyles.HexNumber) * 256);
                                    ExtAddress += byte.Parse(input.Substring(11, 2), NumberStyles.HexNumber);
                                    break;
                                case RecordTypes.RecordTypes_SegmentAddress:
                                    throw new Exception();
                                default:
                                    throw new Exception();
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch (Exception)
            {
                Buffer = null;
            }
            finally
            {
                sr.Close();
            }
        }

        /// <summary>
        /// Riporta il numero totale di messaggi contenuti nel buffer.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private int NumeroTotaleMessaggi(byte[] buffer)
        {
            int count = 0;
            byte b1, b2, b3, b4, b5, b6;
            int blen;
            int index = 10;
            try
            {
                while (index < buffer.GetUpperBound(0))
                {
                    b1 = buffer[index + 2];
                    b2 = buffer[index + 1];
                    b3 = buffer[index];
                    b4 = buffer[index + 5];
                    b5 = buffer[index + 4];
                    b6 = buffer[index + 3];
                    blen = b4 * 0x10000 + b5 * 0x100 + b6;
                    count++;
                    index = index + blen + 6;
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return count;
        }

        /// <summary>
        /// Scrittura programma AmicaWeb.
        /// </summary>
        /// <returns></returns>
        private bool ProgrammingMessage()
        {
            DelegateIntParameter par_SetMaxValue = new DelegateIntParameter(MainForm.SetMaxValue);
            DelegateIntParameter par_SetValue = new DelegateIntParameter(MainForm.SetValue);
            DelegateVoidParameter par_IncValue = new DelegateVoidParameter(MainForm.IncValue);
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            if (MainForm.SerialPort.IsOpen)
            {
                MainForm.Invoke(par_SetText, "Programmazione dati in corso... ");
                int Index = 0;
                int TotIndex = 0;
                int Address;
                int messaggi = NumeroTotaleMessaggi(Buffer);
                int blocchi;
                int resto;
                int RealLen;

                byte[] temp = null;

                try
                {
                    while (Index < Buffer.GetUpperBound(0))
                    {
                        Address = Buffer[Index + 2] * 0x10000 + Buffer[Index + 1] * 0x100 + Buffer[Index];
                        blocchi = Buffer[Index + 5] * 0x10000 + Buffer[Index + 4] * 0x100 + Buffer[Index + 3];
                        TotIndex++;
                        byte[] buffer = new byte[blocchi];
                        Array.Copy(Buffer, Index + 6, buffer, 0, buffer.Length);


                        int MSSize = 128;
                        int subIndex = 1;
                        int par_value = 0;
                        RealLen = 0;
                        int max = (buffer.Length / MSSize / 2) + 1;
                        resto = buffer.Length % MSSize;
                        MainForm.Invoke(par_SetMaxValue, max);
                        MainForm.Invoke(par_SetValue, par_value);
                        while (RealLen < buffer.Length)
                        {
                            iStato = StatoConnessione.WaitRxData;
                            if (buffer.Length - RealLen < 128)
                                MSSize = buffer.Length - RealLen;
                            else
                                MSSize = 128;
                            temp = new byte[MSSize + 6];
                            Array.Copy(buffer, RealLen, temp, 5, MSSize);
                            temp[0] = (byte)MSSize;
                            temp[1] = (byte)((RealLen + Address) / 0x10000);
                            int tmpaddress = (RealLen + Address) % 0x10000;
                            temp[2] = (byte)(tmpaddress / 0x100);
                            temp[3] = (byte)(tmpaddress % 0x100);
                            temp[4] = 0x02;
                            temp[temp.GetUpperBound(0)] = 0x00;
                            WriteComm(temp);

                            Timer.Change(3000, Timeout.Infinite);
                            while (iStato == StatoConnessione.WaitRxData)
                            {
                                Thread.Sleep(1);
                                if (MainForm.SerialPort.BytesToRead > 0)
                                {
                                    sbRisposta.Append(MainForm.SerialPort.ReadExisting());
                                    if (sbRisposta.ToString().IndexOf(".\r\n") == -1)
                                        Timer.Change(10000, Timeout.Infinite);
                                    else
                                        iStato = StatoConnessione.StandBy;
                                }
                            }
                            if (iStato != StatoConnessione.StandBy)
                                break;

                            if ((subIndex / 2) != par_value)
                            {
                                par_value = subIndex / 2;
                                MainForm.Invoke(par_IncValue);
                            }

                            subIndex++;
                            RealLen = RealLen + MSSize;
                        }
                        if (iStato != StatoConnessione.StandBy)
                            break;

                        Index = Index + blocchi + 6;
                        MainForm.Invoke(par_SetValue, max);

                    }
                }
                catch (Exception)
                {
                    iStato = StatoConnessione.Error;
                }
                Timer.Change(Timeout.Infinite, 1000);
                if (iStato == StatoConnessione.StandBy)
                {
                    MainForm.Invoke(par_AddText, "fatto!");
                    return true;
                }
                else if (iStato == StatoConnessione.Timeout)
                {
                    MainForm.Invoke(par_AddText, "timeout!");
                }
                else
                {
                    MainForm.Invoke(par_AddText, "errore!");
                }
            }
            return false;
        }

        /// <summary>
        /// Cancellazione di tutta la memoria a partire dall'indirizzo 0x1D070000.
        /// </summary>
        /// <returns></returns>
        private bool EraseMessage()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            DelegateIntParameter par_SetValue = new DelegateIntParameter(MainForm.SetValue);
            if (MainForm.SerialPort.IsOpen)
            {
                MainForm.Invoke(par_SetValue, 0);
                MainForm.Invoke(par_SetText, "Inizio programmazione dati... ");
                iStato = StatoConnessione.WaitRxData;
                WriteComm(new byte[] { 0x01, 0x00, 0x00, 0x01, 0x03, 0x05, 0x00 });
                Timer.Change(6000, Timeout.Infinite);
                while (iStato == StatoConnessione.WaitRxData)
                {
                    Thread.Sleep(1);
                    if (MainForm.SerialPort.BytesToRead > 0)
                    {
                        sbRisposta.Append(MainForm.SerialPort.ReadExisting());
                        if (sbRisposta.ToString().IndexOf(".\r\n") == -1)
                            Timer.Change(10000, Timeout.Infinite);
                        else
                        {
                            MainForm.Invoke(par_AddText, "fatto!");
                            iStato = StatoConnessione.StandBy;
                        }
                    }
                }
                Timer.Change(Timeout.Infinite, 1000);
                if (iStato == StatoConnessione.StandBy)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Funzione imposta chiusura memoria di programma
        /// </summary>
        /// <returns></returns>
        private bool SetLockMessage()
        {
            DelegateStringParameter par_SetText = new DelegateStringParameter(MainForm.SetText);
            DelegateStringParameter par_AddText = new DelegateStringParameter(MainForm.AddText);
            if (MainForm.SerialPort.IsOpen)
            {
                MainForm.Invoke(par_SetText, "Fine programmazione dati...");
                iStato = StatoConnessione.WaitRxData;
                WriteComm(new byte[] { 0x01, 0x00, 0x00, 0x01, 0x05, 0x07, 0x00 });
                Timer.Change(3000, Timeout.Infinite);
                while (iStato == StatoConnessione.WaitRxData)
                {
                    Thread.Sleep(1);
                    if (MainForm.SerialPort.BytesToRead > 0)
                    {
                        sbRisposta.Append(MainForm.SerialPort.ReadExisting());
                        if (sbRisposta.ToString().IndexOf(".\r\n") != -1)
                        {
                            MainForm.Invoke(par_AddText, " fatto!");
                            iStato = StatoConnessione.StandBy;
                        }
                    }
                }
                Timer.Change(Timeout.Infinite, 1000);
                if (iStato == StatoConnessione.StandBy)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Calcolo del checksum sul firmware da programmare.
        /// </summary>
        public string Checksum
        {
            get
            {
                if (this.Buffer == null)
                    return "N/D";
                int i;
                int sum = 0;
                for (i = 0; i < MaxByteCount; i++)
                {
                    sum = sum + this.Buffer[i];
                }
                sum = sum & 0xFFFF;
                string s = string.Format("{0:x4}", sum);
                return s.ToUpper();
            }
        }

        /// <summary>
        /// Validazione del file HEX.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public bool ValidateHexFile(string filename)
        {
            return true;
        }

        /// <summary>
        /// Invia datto al dispositivo
        /// </summary>
        /// <param name="b">Buffer</param>
        /// <returns>Buffer inviato</returns>
        private string WriteComm(byte[] b)
        {
            if (sbRisposta.Length > 0)
                sbRisposta.Remove(0, sbRisposta.Length);
            try
            {
                StringBuilder stb = new StringBuilder(":");
                int sum = 0;
                for (int i = 0; i < b.Length - 1; i++)
                {
                    sum += b[i];
                    sum = sum % 0x100;
                }
                b[b.Length - 1] = (byte)(0x100 - sum);
                for (int i = 0; i < b.Length; i++)
                {
                    stb.Append(string.Format("{0:x2}", b[i]).ToUpper());
                }
                MainForm.SerialPort.Write(stb.ToString());
                return stb.ToString();
            }
            catch(Exception )
            {
                iStato = StatoConnessione.Error;
            }
            return null;
        }

        /// <summary>
        /// Invia dati ad interfaccia Seriale.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="len"></param>
        private void WriteCommBlock(byte[] buffer, int len)
        {
            try
            {
                MainForm.SerialPort.Write(buffer, 0, len);
            }
            catch(Exception e)
            {
                Console.WriteLine("Si è verificato un errore nell'invio dati.");
                Console.WriteLine("{0}", e.Message);
                iStato = StatoConnessione.StandBy;
            }
        }

        /// <summary>
        /// Legge blocco di dati da seriale.
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        private byte[] ReadCommBlock(int len)
        {
            return ReadCommBlock(len, 3000);
        }
        /// <summary>
        /// Legge blocco di dati da seriale.
        /// </summary>
        /// <param name="len"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private byte[] ReadCommBlock(int len, int timeout)
        {
            iStato = StatoConnessione.WaitRxData;
            Timer.Change(timeout, Timeout.Infinite);
            byte[] buffer = new byte[len];
            while (iStato == StatoConnessione.WaitRxData)
            {
                Thread.Sleep(1);
                if (MainForm.SerialPort.BytesToRead >= len)
                {
                    for (int i = 0; i < len; i++)
                        buffer[i] = (byte)MainForm.SerialPort.ReadByte();
                    iStato = StatoConnessione.StandBy;
                }
            }

            if (iStato == StatoConnessione.StandBy)
                return buffer;
            else
                return null;
        }
        /// <summary>
        /// Invio pacchetto protocollo.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="len"></param>
        private void SendPacket(byte[] buffer, int len)
        {
			byte sum = 0;
			byte[] mbuffer = new byte[5000];
			int index = 0;
            try
            {
                // STX.
                for (int x = 0; x < 4; x++)
                {
                    mbuffer[index] = STX;
                    index++;
                }

                for (int x = 0; x < len; x++)
                {
                    switch (buffer[x])
                    {
                        case ETX:
                        case DLE:
                        case STX:
                            mbuffer[index] = DLE;
                            index++;
                            break;
                    }
                    sum += buffer[x];
                    mbuffer[index] = buffer[x];
                    index++;
                }
                mbuffer[index] = (byte)((~sum + 1) & 0xFF);
                switch (mbuffer[index])
                {
                    case ETX:
                    case DLE:
                    case STX:
                        mbuffer[index] = DLE;
                        index++;
                        break;
                }
                mbuffer[index] = (byte)((~sum + 1) & 0xFF);
                index++;

                mbuffer[index] = ETX;
                index++;
                MainForm.SerialPort.Write(mbuffer, 0, index);
            }
            catch(Exception e)
            {
                Console.WriteLine("Si è verificato un errore nell'invio dati.");
                Console.WriteLine("{0}", e.Message);
                iStato = StatoConnessione.StandBy;
            }
        }
        /// <summary>
        /// Legge pacchetto dati da seriale.
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        private byte[] GetPacket(int len)
        {
            return GetPacket(len, 3000);
        }
        /// <summary>
        /// Legge pacchetto dati da seriale.
        /// </summary>
        /// <param name="len"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        private byte[] GetPacket(int len, int timeout)
        {
			byte r1;
			int index = 0;
			int sum = 0;
			bool esc = false;
			byte[] buffer1 = new byte[100];
			iStato = StatoConnessione.WaitRxData;
			Timer.Change(timeout, Timeout.Infinite);
            byte[] buffer = new byte[len];
            try
            {
                while (iStato == StatoConnessione.WaitRxData)
                {
                    Thread.Sleep(1);
                    if (MainForm.SerialPort.BytesToRead > 0)
                    {
                        int tot = MainForm.SerialPort.Read(buffer1, 0, 100);
                        if (tot > 0)
                        {
                            for (int i = 0; i < tot; i++)
                            {
                                r1 = buffer1[i];
                                if (esc)
                                {
                                    esc = false;
                                    if (index == len)
                                        return null;
                                    else
                                    {
                                        buffer[index] = r1;
                                        sum += r1;
                                        index++;
                                    }
                                }
                                else
                                {
                                    switch (r1)
                                    {
                                        case DLE:
                                            esc = true;
                                            break;
                                        case STX:
                                            index = 0;
                                            sum = 0;
                                            break;
                                        case ETX:
                                            iStato = StatoConnessione.StandBy;
                                            break;
                                        default:
                                            if (index == len)
                                                return null;
                                            else
                                            {
                                                buffer[index] = r1;
                                                sum += r1;
                                                index++;
                                            }
                                            break;
                                    }
                                    
                                    
                                }
                            }
                        }
                    }
                }

                if (iStato == StatoConnessione.StandBy)
                {
                    if (index != len)
                        return null;

                    r1 = (byte)((~sum + 1) & 0xFF);
                    if (r1 == 0)
                        return buffer;
                }

                return null;
            }
            catch (Exception )
            {
                return null;
            }
        }



        /// <summary>
        /// Conversione da BYTE[4] ad INT32.
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns>Intero a 32 bit</returns>
        private int BytesToInt(byte[] buffer)
        {
            return (buffer[3] << 24) +
                (buffer[2] << 16) +
                (buffer[1] << 8) +
                buffer[0];
        }

        /// <summary>
        /// Creazione tabella device.
        /// </summary>
        private void InitDeviceList()
        {
            this.DeviceList = new Hashtable();
            // Gruppo 5 (512K).
            this.DeviceList.Add(0x78, "PIC32MX460F512L");
            // Gruppo 4 (256K).
            this.DeviceList.Add(0x74, "PIC32MX460F256L");
            // Gruppo 3 (128K).
            this.DeviceList.Add(0x6C, "PIC32MX440F128L");
            this.DeviceList.Add(0x52, "PIC32MX440F256H");
            // Gruppo 2 (32K).
            this.DeviceList.Add(0x42, "PIC32MX420F032H");

            // Gruppo 5 (512K).
            this.DeviceList.Add(0x38, "PIC32MX360F512L");
            // Gruppo 4 (256K).
            this.DeviceList.Add(0x34, "PIC32MX360F256L");
            // Gruppo 3 (128K).
            this.DeviceList.Add(0x2A, "PIC32MX320F128L");
            this.DeviceList.Add(0x12, "PIC32MX340F256H");
            // Gruppo 2 (32K).
            this.DeviceList.Add(0x0A, "PIC32MX320F128H");
            this.DeviceList.Add(0x06, "PIC32MX320F064H");
            this.DeviceList.Add(0x02, "PIC32MX320F032H");
            // Unknoun
            this.DeviceList.Add(0x00, "PICUNKNOWN");
        }

        /// <summary>
        /// Proprietà. True se programmazione in corso.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.Running;
            }
        }



    }
}
