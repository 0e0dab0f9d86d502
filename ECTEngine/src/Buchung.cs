using System;

namespace ECTEngine
{
    /// <summary>Eine Einnahme- oder Ausgabenbuchung, auf Wunsch mit AfA-Angaben.</summary>
    public sealed class Buchung
    {
        /// <summary>The group lives in the extension data, so it survives the file and the native side.</summary>
        private const string GruppenNs = "ECT";
        private const string GruppenSchluessel = "Gruppe";

        public Guid Uuid { get; set; } = Guid.NewGuid();
        public Buchungsart Art { get; set; }
        public DateTime Datum { get; set; }
        public Betrag BruttoBetrag { get; set; }
        public string Konto { get; set; } = "";
        public string Belegnummer { get; set; } = "";
        public string Betrieb { get; set; } = "";
        public string Bestandskonto { get; set; } = "";
        public string Beschreibung { get; set; } = "";

        // These starting values are exactly what BuchungZuXml treats as "no AfA chosen".
        public int AfaJahre { get; set; } = 1;
        public int AfaNr { get; set; } = 1;
        public int AfaRestwertCent { get; set; }
        public bool AfaDegressiv { get; set; }
        public int AfaSatz { get; set; }
        public AfaGenauigkeit AfaGenauigkeit { get; set; } = AfaGenauigkeit.EntsprechendEinstellungen;

        public ErweiterungStore Erweiterungen { get; set; } = new ErweiterungStore();

        /// <summary>Name der Buchungsgruppe; "" ohne Gruppe.</summary>
        public string Gruppe
        {
            get { return Erweiterungen.Hole(GruppenNs, GruppenSchluessel, ""); }
        }

        /// <summary>Kopie mit eigenen Erweiterungen und derselben Uuid.</summary>
        public Buchung Clone()
        {
            var kopie = (Buchung)MemberwiseClone();
            kopie.Erweiterungen = new ErweiterungStore();
            foreach (var (ns, schluessel, wert) in Erweiterungen.Alle())
            {
                kopie.Erweiterungen.Setze(ns, schluessel, wert);
            }
            return kopie;
        }

        public void EntferneGruppe()
        {
            Erweiterungen.Setze(GruppenNs, GruppenSchluessel, null);
        }
    }
}
