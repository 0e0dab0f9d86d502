/*
 * STAND-IN for the WPF view library ECTViews (journal, dialogs, window positions), which does not
 * run on these machines. It holds only what the bridge calls. Dialogs and questions answer OK and
 * yes unless a caller sets another answer; the journal keeps its last selection and a refresh count
 * where a run can read them, and its action events are plain delegates a run can raise.
 */
using System;
using System.Collections.Generic;
using ECTEngine;

namespace ECTViews
{
    /// <summary>Fensterpositionen, gelesen und geschrieben über das Anwendungsprofil.</summary>
    public static class FensterPosition
    {
        public static Func<string, string, int, int> ProfilIntLesen;
        public static Action<string, string, int> ProfilIntSchreiben;
    }

    public static class ViewHost
    {
        public static bool JaNeinAntwort = true;

        public static bool TextfeldHatFokus()
        {
            return false;
        }

        public static bool FrageJaNein(string frage)
        {
            return JaNeinAntwort;
        }
    }

    /// <summary>Dialog zum Erfassen und Bearbeiten einer Buchung; schreibt nur bei OK in die Buchung.</summary>
    public static class BuchungDialog
    {
        public static bool Antwort = true;

        public static bool Zeige(Buchung buchung, int vorlagenSlot, IntPtr owner)
        {
            return Antwort;
        }
    }
}

namespace ECTViews.Journal
{
    /// <summary>Das in ein Dokumentfenster eingebettete Journal.</summary>
    public sealed class JournalEmbed
    {
        private static readonly Dictionary<IntPtr, JournalEmbed> Journale = new Dictionary<IntPtr, JournalEmbed>();

        public static IEnumerable<Guid> LetzteSelektion;
        public static int Aktualisierungen;

        public Action<Buchung> Bearbeiten;
        public Action<Buchung, int> Umwandeln;
        public Action<IList<Buchung>> LoeschenMehrere;
        public Action<Buchung> Kopieren;
        public Action<Buchung> KopierenMitNeuerBelegnummer;
        public Action<Buchung> AfaAbgang;

        /// <summary>Das Journal des Fensters; beim ersten Aufruf wird es angelegt.</summary>
        public static JournalEmbed FuerFenster(IntPtr hWnd)
        {
            if (!Journale.TryGetValue(hWnd, out JournalEmbed journal))
            {
                journal = new JournalEmbed();
                Journale[hWnd] = journal;
            }
            return journal;
        }

        public static void SelektiereBuchungen(IEnumerable<Guid> uuids)
        {
            LetzteSelektion = uuids;
        }

        public static void AktualisiereAlle(object anlass)
        {
            Aktualisierungen++;
        }
    }

    public static class JournalHost
    {
        public static void AktualisiereOffenesJournal(object anlass)
        {
            JournalEmbed.Aktualisierungen++;
        }
    }
}
