namespace ECTBridge
{
    /// <summary>
    /// Only the native bridge address is stored. It is cast the same way as in JournalEventHandler.
    /// </summary>
    internal class BuchenWeiterHandler
    {
        public nint m_pBridge;
    }
}
namespace ECTBridge
{
    internal class JournalEventHandler
    {
        public nint m_pBridge;

        public nint m_hwnd;

        public unsafe void OnBearbeiten(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* ptr = (CEasyCashDocBridge*)(void*)m_pBridge;
            if (ptr == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            // Here the booking is located by IndexOf on the list, not by FindeBuchungIndex.
            int num = Module1.HoleBuchungsDocument(*(int*)((nint)ptr + 80452)).Buchungen.IndexOf(b);
            if (num >= 0)
            {
                Module1.ECT_ShowBuchungBearbeitenDialog(ptr, num, (HWND__*)m_hwnd);
                // The open journal is refreshed whenever the booking was found, whatever result
                // the dialog returns.
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnUmwandeln(global::ECTEngine.Buchung b, int nVorlagenSlot)
        {
            CEasyCashDocBridge* ptr = (CEasyCashDocBridge*)(void*)m_pBridge;
            if (ptr == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            int num = Module1.HoleBuchungsDocument(*(int*)((nint)ptr + 80452)).Buchungen.IndexOf(b);
            if (num >= 0)
            {
                Module1.ECT_ShowBuchungUmwandelnDialog(ptr, num, nVorlagenSlot, (HWND__*)m_hwnd);
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnLoeschenMehrere(global::System.Collections.Generic.IList<global::ECTEngine.Buchung> buchungen)
        {
            CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
            if (cEasyCashDocBridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            if (Module1.ECTBridge_LoescheBuchungenMitGruppenAbfrage(cEasyCashDocBridge, buchungen))
            {
                global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            }
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnKopieren(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* ptr = (CEasyCashDocBridge*)(void*)m_pBridge;
            if (ptr == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            global::ECTEngine.BuchungsDocument doc = Module1.HoleBuchungsDocument(*(int*)((nint)ptr + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            // A fresh Uuid keeps the copy apart from the original, also in the saved file.
            buchung.Uuid = global::System.Guid.NewGuid();
            // The copy is taken out of its group before insertion, so it is not linked to the
            // original's group.
            buchung.EntferneGruppe();
            doc.Buchungen.Add(buchung);
            // The index is taken right after Add, with no sort in between, so it refers to the end
            // of the list. It is then passed to the dialog after synchronisation.
            int num = doc.Buchungen.IndexOf(buchung);
            Module1.SynchronisiereDokument(ptr);
            // If the dialog is cancelled, the copy is removed again.
            if (Module1.ECT_ShowBuchungBearbeitenDialog(ptr, num, (HWND__*)m_hwnd) == 0)
            {
                doc.Buchungen.Remove(buchung);
                Module1.SynchronisiereDokument(ptr);
            }
            global::ECTViews.Journal.JournalHost.AktualisiereOffenesJournal(null);
            global::System.GC.KeepAlive(this);
        }

        public unsafe void OnKopierenMitNeuerBelegnummer(global::ECTEngine.Buchung b)
        {
            CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
            if (cEasyCashDocBridge == null)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            global::ECTEngine.BuchungsDocument buchungsDocument = Module1.HoleBuchungsDocument(*(int*)((nint)cEasyCashDocBridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            buchung.EntferneGruppe();
            // Art 0 selects the income counter; every other value selects the expense counter.
            buchung.Belegnummer = ((buchung.Art != 0) ? buchungsDocument.LaufendeBelegnrAusgaben.ToString() : buchungsDocument.LaufendeBelegnrEinnahmen.ToString());
            buchungsDocument.Buchungen.Add(buchung);
            int num = buchungsDocument.Buchungen.IndexOf(buchung);
            Module1.SynchronisiereDokument(cEasyCashDocBridge);
            if (Module1.ECT_ShowBuchungBearbeitenDialog(cEasyCashDocBridge, num, (HWND__*)m_hwnd) == 0)
            {
                buchungsDocument.Buchungen.Remove(buchung);
                Module1.SynchronisiereDokument(cEasyCashDocBridge);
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
    /// This is the native document bridge address; only the address is stored here.
    /// </summary>
    public nint m_pDocBridge;
}
