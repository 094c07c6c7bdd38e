using System.ComponentModel;
using System.Collections.Generic;

namespace SOSTAT.Services.PlausexCentral
{
    /// <summary>
    /// Basisklasse für eine Hintergrundverarbeitung
    /// </summary>
    public class BaseBackgroundWorker : BackgroundWorker
    {
        /// <summary>
        /// Beschreibung der Schritte
        /// </summary>
        public Dictionary<int, string> StepDescription { get; set; }

        /// <summary>
        /// Fehlermeldung
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Mitteilung
        /// </summary>
        public string InfoMessage { get; set; }

        /// <summary>
        /// Wird für die Übergabe dem Nachrichtenid gebraucht
        /// </summary>
        public string MessageId { get; set; }

        /// <summary>
        /// Anzahl Schritte, welche vorgenommen werden müssen.
        /// </summary>
        public virtual int Steps { get; }
    }
}
