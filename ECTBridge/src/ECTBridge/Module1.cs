using System.Linq;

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
/// <summary>Das native Dokument-Bridge-Objekt; nur als Zeiger verwendet.</summary>
internal struct CEasyCashDocBridge
{
}
/// <summary>Natives Fenster-Handle; nur als Zeiger verwendet.</summary>
internal struct HWND__
{
}
/// <summary>
/// Gemeinsame Aktionen der Journal-Handler: Dokument zum Schlüssel, Buchungsdialoge, Löschen mit
/// Gruppenabfrage und AfA-Abgang. Jede Änderung wird ins native Dokument zurückgeschrieben.
/// </summary>
internal static class Module1
{
    public static global::ECTEngine.BuchungsDocument HoleBuchungsDocument(int schluessel)
    {
        return global::ECTBridge.DocBridge.HoleHost(schluessel)?.Engine;
    }

    public static int FindeBuchungIndex(global::ECTEngine.BuchungsDocument doc, global::ECTEngine.Buchung b)
    {
        return global::ECTBridge.BridgeExports.IndexInEngine(doc, b);
    }

    public static unsafe void SynchronisiereDokument(CEasyCashDocBridge* bridge)
    {
        global::ECTBridge.DocBridge.SchreibeEngineNachNativ((nint)bridge);
    }

    public static unsafe int ECT_ShowBuchungBearbeitenDialog(CEasyCashDocBridge* bridge, int index, HWND__* owner)
    {
        return ZeigeBuchungDialog(bridge, index, -1, owner);
    }

    public static unsafe int ECT_ShowBuchungUmwandelnDialog(CEasyCashDocBridge* bridge, int index, int nVorlagenSlot, HWND__* owner)
    {
        return ZeigeBuchungDialog(bridge, index, nVorlagenSlot, owner);
    }

    /// <summary>Zeigt die Buchung am Index im Buchungsdialog; 1 bei OK, 0 bei Abbruch oder ungültigem Index.</summary>
    private static unsafe int ZeigeBuchungDialog(CEasyCashDocBridge* bridge, int index, int nVorlagenSlot, HWND__* owner)
    {
        global::ECTEngine.BuchungsDocument doc = global::ECTBridge.DocBridge.HoleHost((nint)bridge)?.Engine;
        // The dialog writes into the booking only on OK, so a cancel leaves everything as it was.
        if (doc == null || index < 0 || index >= doc.Buchungen.Count
            || !global::ECTViews.BuchungDialog.Zeige(doc.Buchungen[index], nVorlagenSlot, (nint)owner))
        {
            return 0;
        }
        doc.Sort();
        SynchronisiereDokument(bridge);
        return 1;
    }

    /// <summary>Löscht die Buchungen; teilen sie eine Gruppe mit anderen, entscheidet die Frage über die ganze Gruppe.</summary>
    public static unsafe bool ECTBridge_LoescheBuchungenMitGruppenAbfrage(CEasyCashDocBridge* bridge, global::System.Collections.Generic.IList<global::ECTEngine.Buchung> buchungen)
    {
        if (bridge == null || buchungen == null || buchungen.Count == 0)
        {
            return false;
        }
        global::ECTEngine.BuchungsDocument doc = global::ECTBridge.DocBridge.HoleHost((nint)bridge).Engine;
        var gruppen = new global::System.Collections.Generic.HashSet<string>(
            buchungen.Select(b => b.Gruppe).Where(g => g.Length > 0));
        // Chosen bookings are matched by Uuid, so the journal may hand over copies.
        var zuLoeschen = new global::System.Collections.Generic.List<global::ECTEngine.Buchung>(buchungen);
        var restDerGruppen = doc.Buchungen.FindAll(b => gruppen.Contains(b.Gruppe) && !buchungen.Any(x => x.Uuid == b.Uuid));
        if (restDerGruppen.Count > 0 && global::ECTViews.ViewHost.FrageJaNein(
                "Die Buchungen gehören zu einer Gruppe mit weiteren Buchungen. Die ganze Gruppe löschen?"))
        {
            zuLoeschen.AddRange(restDerGruppen);
        }
        foreach (global::ECTEngine.Buchung b in zuLoeschen)
        {
            int index = FindeBuchungIndex(doc, b);
            if (index >= 0)
            {
                doc.Buchungen.RemoveAt(index);
            }
        }
        SynchronisiereDokument(bridge);
        return true;
    }

    /// <summary>Abgang eines Anlageguts: der Restbuchwert wird im laufenden Jahr abgeschrieben.</summary>
    public static unsafe void ECTBridge_FuehreAfaAbgang(CEasyCashDocBridge* bridge, global::ECTEngine.Buchung b)
    {
        // The current AfA year becomes the last one, which writes off all that remains.
        b.AfaJahre = b.AfaNr;
        SynchronisiereDokument(bridge);
    }
}
