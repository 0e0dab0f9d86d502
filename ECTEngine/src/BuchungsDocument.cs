using System;
using System.Collections.Generic;
using System.Linq;

namespace ECTEngine
{
    /// <summary>Datenbestand eines Buchungsjahres: Dokumentfelder, Buchungen und Dauerbuchungen.</summary>
    public sealed class BuchungsDocument
    {
        // A new document starts with the values DokumentAusXml falls back to.
        public int Jahr { get; set; } = DateTime.Today.Year;
        public string Waehrung { get; set; } = "EUR";
        public string UrspruenglicheWaehrung { get; set; } = "";
        public AfaGenauigkeit GlobaleAfaGenauigkeit { get; set; } = AfaGenauigkeit.Monatsgenau;
        public int Buchungszaehler { get; set; }
        public int LaufendeBelegnrEinnahmen { get; set; } = 1;
        public int LaufendeBelegnrAusgaben { get; set; } = 1;
        public int LaufendeBelegnrBank { get; set; } = 1;
        public int LaufendeBelegnrKasse { get; set; } = 1;
        public int DokumentVersion { get; set; }
        public int BackupNachfrageIntervallTage { get; set; } = 7;
        public DateTime BackupNachfrageTermin { get; set; } = DateTime.MinValue;
        public ErweiterungStore Erweiterungen { get; set; } = new ErweiterungStore();

        public List<Buchung> Buchungen { get; } = new List<Buchung>();
        public List<Dauerbuchung> Dauerbuchungen { get; } = new List<Dauerbuchung>();

        /// <summary>Ordnet die Buchungen nach Datum; gleiche Daten behalten ihre Reihenfolge.</summary>
        public void Sort()
        {
            // OrderBy is stable, unlike List.Sort, and the list object itself stays the same.
            List<Buchung> sortiert = Buchungen.OrderBy(b => b.Datum).ToList();
            Buchungen.Clear();
            Buchungen.AddRange(sortiert);
        }

        /// <summary>
        /// Bruttosumme der Einnahmen in Cent; monat 0 für das ganze Jahr, betrieb "" für alle Betriebe.
        /// </summary>
        public long EinnahmenSumme(int monat, string betrieb)
        {
            return Buchungen
                .Where(b => b.Art == Buchungsart.Einnahme
                            && (monat == 0 || b.Datum.Month == monat)
                            && (string.IsNullOrEmpty(betrieb) || b.Betrieb == betrieb))
                .Sum(b => b.BruttoBetrag.InCent);
        }
    }
}
