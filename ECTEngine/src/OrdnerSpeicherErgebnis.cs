/*
 * Holds what a save into a folder changed: counts of new, changed and deleted entries, whether the
 * header was written, and the files touched. Only code in the same assembly can set the values.
 */
using System.Collections.Generic;

namespace ECTEngine
{
    /// <summary>
    /// Ergebnis eines Speichervorgangs in einen Ordner: Anzahl neuer,
    /// geänderter und gelöschter Buchungen sowie die betroffenen Dateien.
    /// </summary>
    public sealed class OrdnerSpeicherErgebnis
    {
        public int NeueBuchungen { get; internal set; }
        public int GeaenderteBuchungen { get; internal set; }
        public int GeloeschteBuchungen { get; internal set; }
        public bool KopfGeschrieben { get; internal set; }

        /// <summary>Betroffene Dateien.</summary>
        public List<string> Dateien { get; } = new List<string>();

        /// <summary>
        /// Depends only on the file list, so the counters and KopfGeschrieben play no part in it.
        /// </summary>
        public bool NichtsGeaendert
        {
            get { return Dateien.Count == 0; }
        }
    }
}
