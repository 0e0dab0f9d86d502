using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ECTEngine
{
    /// <summary>Berechneter Wert eines Formularfeldes als Text, z. B. "1234,56".</summary>
    public sealed class FormularFeldWert
    {
        public FormularFeld Feld { get; internal set; }
        public string Text { get; internal set; }
    }

    /// <summary>Berechnet die Formularfelder aus den Buchungen eines Dokuments.</summary>
    public static class FormularRechner
    {
        /// <summary>
        /// Nettosumme der Buchungen auf den Konten jedes Feldes; betriebFilter "" nimmt alle Betriebe.
        /// </summary>
        public static IReadOnlyList<FormularFeldWert> Berechne(BuchungsDocument doc, FormularDefinition formular, string betriebFilter)
        {
            var werte = new List<FormularFeldWert>();
            foreach (FormularFeld feld in formular.Felder)
            {
                long cent = doc.Buchungen
                    .Where(b => feld.Konten.Contains(b.Konto)
                                && (string.IsNullOrEmpty(betriebFilter) || b.Betrieb == betriebFilter))
                    .Sum(b => b.BruttoBetrag.NettoInCent);
                // The native program compares these texts, so they use its decimal comma and no
                // thousands separator.
                string text = (cent / 100m).ToString("0.00", CultureInfo.InvariantCulture).Replace('.', ',');
                werte.Add(new FormularFeldWert { Feld = feld, Text = text });
            }
            return werte;
        }
    }
}
