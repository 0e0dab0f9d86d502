/*
 * Holds the data of a recurring booking: kind, gross amount, interval, date range, booking day,
 * how far it has run, text fields and extension values, with no logic of its own.
 */
using System;

namespace ECTEngine
{
    /// <summary>Dauerbuchung, die in festem Intervall Buchungen erzeugt.</summary>
    public sealed class Dauerbuchung
    {
        public Buchungsart Art { get; set; }
        public Betrag BruttoBetrag { get; set; }
        public Intervall Intervall { get; set; } = Intervall.Monatlich;
        public DateTime VonDatum { get; set; }
        public DateTime BisDatum { get; set; }
        public int Buchungstag { get; set; } = 1;
        /// <summary>
        /// No initializer, so a new instance starts at DateTime.MinValue.
        /// </summary>
        public DateTime AusgefuehrtBis { get; set; }
        public string Konto { get; set; } = "";
        public string Belegnummer { get; set; } = "";
        public string Betrieb { get; set; } = "";
        public string Bestandskonto { get; set; } = "";
        public string Beschreibung { get; set; } = "";
        public ErweiterungStore Erweiterungen { get; set; } = new ErweiterungStore();
    }
}
