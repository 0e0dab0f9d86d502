internal class JournalEventHandler
{
    public nint m_pBridge;
    public nint m_hwnd;

    public unsafe void OnBearbeiten(global::ECTEngine.Buchung b)
    {
        // m_pBridge holds a native CEasyCashDocBridge address; zero means no document is attached,
        // and every handler then returns without doing anything.
        CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (cEasyCashDocBridge != null && b != null)
        {
            // The int stored at byte offset 80452 of the bridge is the key HoleBuchungsDocument
            // uses to find the managed document. The booking is looked up by FindeBuchungIndex,
            // and a negative result means it is no longer in that document.
            int num = Module1.FindeBuchungIndex(Module1.HoleBuchungsDocument(*(int*)((nint)cEasyCashDocBridge + 80452)), b);
            // The journals are refreshed only when the dialog returns nonzero. Zero leaves the
            // views as they are.
            if (num >= 0 && Module1.ECT_ShowBuchungBearbeitenDialog(cEasyCashDocBridge, num, (HWND__*)(void*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            // KeepAlive holds this handler alive until the native calls that use m_pBridge and
            // m_hwnd have returned.
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    public unsafe void OnUmwandeln(global::ECTEngine.Buchung b, int nVorlagenSlot)
    {
        CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (cEasyCashDocBridge != null && b != null)
        {
            int num = Module1.FindeBuchungIndex(Module1.HoleBuchungsDocument(*(int*)((nint)cEasyCashDocBridge + 80452)), b);
            // nVorlagenSlot is passed through unchanged; this method does not check its range.
            if (num >= 0 && Module1.ECT_ShowBuchungUmwandelnDialog(cEasyCashDocBridge, num, nVorlagenSlot, (HWND__*)(void*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    public unsafe void OnLoeschenMehrere(global::System.Collections.Generic.IList<global::ECTEngine.Buchung> buchungen)
    {
        CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (cEasyCashDocBridge == null)
        {
            global::System.GC.KeepAlive(this);
            return;
        }
        // The bridge call decides whether the deletion happens, including any group prompt. The
        // journals are refreshed only when it returns true. buchungen is passed as is, even when
        // it is null or empty.
        if (Module1.ECTBridge_LoescheBuchungenMitGruppenAbfrage(cEasyCashDocBridge, buchungen))
        {
            global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
        }
        global::System.GC.KeepAlive(this);
    }

    public unsafe void OnKopieren(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (cEasyCashDocBridge != null && b != null)
        {
            global::ECTEngine.BuchungsDocument doc = Module1.HoleBuchungsDocument(*(int*)((nint)cEasyCashDocBridge + 80452));
            // The copy gets a fresh Uuid so that FindeBuchungIndex can tell it apart from the
            // original.
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            doc.Buchungen.Add(buchung);
            // After sorting, the copy's position is unknown, and the native side must be
            // synchronised before the dialog opens. That is why the index is looked up afresh only
            // after SynchronisiereDokument.
            doc.Sort();
            Module1.SynchronisiereDokument(cEasyCashDocBridge);
            int num = Module1.FindeBuchungIndex(doc, buchung);
            if (Module1.ECT_ShowBuchungBearbeitenDialog(cEasyCashDocBridge, num, (HWND__*)(void*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            else
            {
                // If the dialog is cancelled, the copy is removed again. Its index is looked up
                // once more because the dialog may have moved it, and the document is then
                // synchronised a second time so native and managed state agree.
                int num2 = Module1.FindeBuchungIndex(doc, buchung);
                if (num2 >= 0)
                {
                    doc.Buchungen.RemoveAt(num2);
                }
                Module1.SynchronisiereDokument(cEasyCashDocBridge);
            }
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    public unsafe void OnKopierenMitNeuerBelegnummer(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* cEasyCashDocBridge = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (cEasyCashDocBridge != null && b != null)
        {
            global::ECTEngine.BuchungsDocument buchungsDocument = Module1.HoleBuchungsDocument(*(int*)((nint)cEasyCashDocBridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            // Art 0 takes the running income voucher number and any other Art takes the expense
            // one. Only the number is copied in here; this method does not advance the counter.
            buchung.Belegnummer = ((buchung.Art != 0) ? buchungsDocument.LaufendeBelegnrAusgaben.ToString() : buchungsDocument.LaufendeBelegnrEinnahmen.ToString());
            buchungsDocument.Buchungen.Add(buchung);
            buchungsDocument.Sort();
            Module1.SynchronisiereDokument(cEasyCashDocBridge);
            int num = Module1.FindeBuchungIndex(buchungsDocument, buchung);
            if (Module1.ECT_ShowBuchungBearbeitenDialog(cEasyCashDocBridge, num, (HWND__*)(void*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            else
            {
                int num2 = Module1.FindeBuchungIndex(buchungsDocument, buchung);
                if (num2 >= 0)
                {
                    buchungsDocument.Buchungen.RemoveAt(num2);
                }
                Module1.SynchronisiereDokument(cEasyCashDocBridge);
            }
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    public unsafe void OnAfaAbgang(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* ptr = (CEasyCashDocBridge*)(void*)m_pBridge;
        if (ptr != null && b != null)
        {
            global::ECTEngine.BuchungsDocument buchungsDocument = Module1.HoleBuchungsDocument(*(int*)((nint)ptr + 80452));
            int num = Module1.FindeBuchungIndex(buchungsDocument, b);
            // A booking that can no longer be found in the document is ignored without any
            // message.
            if (num < 0)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            global::System.Collections.Generic.List<global::ECTEngine.Buchung> buchungen = buchungsDocument.Buchungen;
            // The disposal is handed the document's own instance at that index rather than the
            // passed-in object. No journal refresh is triggered here.
            Module1.ECTBridge_FuehreAfaAbgang(ptr, buchungen[num]);
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }
}
