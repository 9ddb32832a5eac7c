using System;

namespace Dalvidor.Upgrade {

    /// <summary>
    /// Esito dell'aggiornamento notificato dal programmatore.
    /// </summary>
    public enum TYPE_RESULT {
        Ok,
        PortError,
        TimeoutError,
        Error,
        Interrupt
    }

    /// <summary>
    /// Evento: fine programmazione, con il suo esito.
    /// </summary>
    public delegate void ProgEventHandler(object sender, ProgEventArgs e);

    /// <summary>
    /// Argomenti dell'evento di fine programmazione.
    /// </summary>
    public class ProgEventArgs : EventArgs {

        public TYPE_RESULT TypeResult;

        /// <summary>
        /// Descrizione facoltativa dell'esito.
        /// </summary>
        public String Message;

        public ProgEventArgs(TYPE_RESULT typeResult) : this(typeResult, "") {
        }

        public ProgEventArgs(TYPE_RESULT typeResult, String message) {
            TypeResult = typeResult;
            Message = message;
        }
    }

    /// <summary>
    /// Delegate per le chiamate Invoke sulla form principale.
    /// </summary>
    public delegate void DelegateStringParameter(String text);
    public delegate void DelegateIntParameter(int value);
    public delegate void DelegateVoidParameter();

    /// <summary>
    /// Tipi di record del formato Intel HEX.
    /// </summary>
    public enum RecordTypes {
        RecordTypes_Data = 0x00,
        RecordTypes_EndOfFile = 0x01,
        RecordTypes_SegmentAddress = 0x02,
        RecordTypes_ExtendedAddress = 0x04
    }
}
