using System;
using System.Runtime.Serialization;

namespace LorlaRio.FrameworkExceptions
{
    /// <summary>
    /// Standard exception thrown by framework
    /// </summary>
    [Serializable]
    public class FrameworkException : Exception
    {
        /// <summary>
        /// -1 means no code was given; only the constructors that take an error code set it.
        /// </summary>
        private int errorCode = -1;

        public FrameworkException(string info) : base(info) { }
        public FrameworkException(string info, Exception inner) : base(info, inner) { }
        public FrameworkException(string info, int errorCode) : base(info) { ErrorCode = errorCode; }
        public FrameworkException(string info, int errorCode, Exception inner) : base(info, inner) { ErrorCode = errorCode; }

        public int ErrorCode
        {
            get { return errorCode; }
            set { errorCode = value; }
        }

        /// <summary>
        /// Erzeugen einer FsFrameworkException aus Serialisierten Daten
        /// </summary>
        /// <param name="info">Serialisierungs Umgebungs Daten</param>
        /// <param name="context">Stream mit serialisierten Daten dieser Exception</param>
        public FrameworkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The key "errorCode" must match GetObjectData.
            errorCode = info.GetInt32("errorCode");
        }

        /// <summary>
        /// Serialisieren der Exception
        /// </summary>
        /// <param name="info">Serialisierungs Umgebungs Daten</param>
        /// <param name="context">Stream mit serialisierten Daten</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("errorCode", errorCode);
        }

        /// <summary>
        /// These codes are carried in ErrorCode. They are readonly fields, not const, so they
        /// cannot be used as case labels in a switch.
        /// </summary>
        public static readonly int YouHaveToSortBeforeSave = 3000; // Sie müssen vor dem Speichern die Zeilen des DataGridView sortieren
        public static readonly int NoSortBecauseOfDroppedEntriesInColl = 3001; // Das Dataset ist ungesortet, weil interne Einträge dort entfernt wurden
        public static readonly int YouHaveToSaveBeforeApplyAFilter = 3002; // Sie müssen vor dem Setzen eines Filters den geänderten Datensatz sichern
    }
}
