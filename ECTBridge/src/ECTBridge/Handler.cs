/*
 * Connects journal actions from the managed view to a native document bridge held as a raw nint
 * pointer. JournalEventHandler casts m_pBridge to CEasyCashDocBridge* and reads an int at byte
 * offset 80452 of it to fetch the BuchungsDocument through JournalAktionen. It then finds the
 * booking's position and hands that index and m_hwnd to a dialog call. Afterwards it refreshes
 * open journals through JournalHost.AktualisiereOffenesJournal. The other classes only carry
 * pointer fields or are empty.
 */
namespace ECTBridge
{
    internal class BuchenWeiterHandler
    {
        public nint m_pBridge;
    }
}
namespace ECTBridge
{
    internal class JournalEventHandler
    {
        /// <summary>
        /// Address of the native bridge; when it is zero the cast pointer compares equal to null
        /// and every handler method returns without doing anything.
        /// </summary>
        public nint m_pBridge;

        /// <summary>
        /// Owner window handed to each dialog call after a cast to HWND__*.
        /// </summary>
        public nint m_hwnd;

        public unsafe void OnBearbeiten(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
            if (bridge == null)
            {
                // KeepAlive runs on each exit path, so this handler stays reachable until the
                // method ends.
                global::System.GC.KeepAlive(this);
                return;
            }
            // The int at byte offset 80452 of the bridge selects the document; IndexOf gives -1
            // for a booking not in Buchungen, and then no dialog opens and nothing is refreshed.
            int index = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452)).Buchungen.IndexOf(b);
            if (index >= 0)
            {
                JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd);
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnUmwandeln(global::ECTEngine.Buchung b, int nVorlagenSlot)
        {
            CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
            if (bridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            int index = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452)).Buchungen.IndexOf(b);
            if (index >= 0)
            {
                JournalAktionen.ECT_ShowBuchungUmwandelnDialog(bridge, index, nVorlagenSlot, (HWND__*)m_hwnd);
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnLoeschenMehrere(global::System.Collections.Generic.IList<global::ECTEngine.Buchung> buchungen)
        {
            CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
            if (bridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            // The journal is refreshed only when the delete call returns true.
            if (JournalAktionen.ECTBridge_LoescheBuchungenMitGruppenAbfrage(bridge, buchungen))
            {
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnKopieren(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
            if (bridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            global::ECTEngine.BuchungsDocument doc = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            // A fresh Uuid keeps the copy apart from the original, also in the saved file.
            buchung.Uuid = global::System.Guid.NewGuid();
            buchung.EntferneGruppe();
            doc.Buchungen.Add(buchung);
            // IndexOf reads the copy's position back after Add; the dialog edits the entry at that
            // index.
            int index = doc.Buchungen.IndexOf(buchung);
            // This runs before the dialog and again after a cancel, so synchronisation happens
            // both with and without the copy in the list.
            JournalAktionen.SynchronisiereDokument(bridge);
            // If the dialog is cancelled, the copy is removed again.
            if (JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd) == 0)
            {
                doc.Buchungen.Remove(buchung);
                JournalAktionen.SynchronisiereDokument(bridge);
            }
            // Unlike edit and convert, copying refreshes the journal even after a cancel.
            global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            global::System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Same steps as OnKopieren, except that the copy's Belegnummer is replaced by a running
        /// counter before it is added.
        /// </summary>
        public unsafe void OnKopierenMitNeuerBelegnummer(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
            if (bridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            global::ECTEngine.BuchungsDocument buchungsDocument = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            buchung.EntferneGruppe();
            // Einnahme selects the income counter; every other value selects the expense counter.
            buchung.Belegnummer = ((buchung.Art != global::ECTEngine.Buchungsart.Einnahme) ? buchungsDocument.LaufendeBelegnrAusgaben.ToString() : buchungsDocument.LaufendeBelegnrEinnahmen.ToString());
            // For an Einnahme with LaufendeBelegnrEinnahmen at 17, the copy enters the list with
            // Belegnummer "17"; the counter is only read here.
            buchungsDocument.Buchungen.Add(buchung);
            int index = buchungsDocument.Buchungen.IndexOf(buchung);
            JournalAktionen.SynchronisiereDokument(bridge);
            if (JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd) == 0)
            {
                buchungsDocument.Buchungen.Remove(buchung);
                JournalAktionen.SynchronisiereDokument(bridge);
            }
            global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            global::System.GC.KeepAlive(this);
        }
    }
}
namespace Einstellungen
{
    internal class SektionGeaendertHandler
    {
    }
    internal class WertGeaendertHandler
    {
    }
    internal class StatusHandler
    {
    }
    internal class PresetsHandler
    {
    }
}
internal class EinstellungenDokumentHandler
{
    /// <summary>
    /// Held as a raw address in nint; nothing in this file reads it.
    /// </summary>
    public nint m_pDocBridge;
}
