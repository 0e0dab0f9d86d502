/// <summary>
/// Handles journal actions against a native bridge pointer and an owner window. Each method ends
/// without any call when the bridge or the booking is null. Otherwise it locates the booking in the
/// document obtained through HoleBuchungsDocument and passes its index to a JournalAktionen dialog
/// or action. Copy methods add a clone with a fresh Uuid, sort the document and synchronise it,
/// open the edit dialog, and remove the clone again if the dialog returns zero. Open journals are
/// refreshed through JournalEmbed.AktualisiereAlle only after a non-zero dialog result or a
/// successful deletion. Every return path ends with GC.KeepAlive(this).
/// </summary>
internal class JournalEventHandler
{
    /// <summary>
    /// Native bridge address; a zero value, like a null booking, makes each method end without any
    /// call.
    /// </summary>
    public nint m_pBridge;
    /// <summary>
    /// Owner window for the dialogs, cast to HWND__* at each call.
    /// </summary>
    public nint m_hwnd;

    public unsafe void OnBearbeiten(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge != null && b != null)
        {
            // FindeBuchungIndex searches the document selected by the int at byte offset 80452; a
            // negative result skips the dialog.
            int index = JournalAktionen.FindeBuchungIndex(JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452)), b);
            // The && short-circuits, so a negative index shows no dialog, and the journal is
            // refreshed only when the dialog returns non-zero.
            if (index >= 0 && JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            // Both branches call KeepAlive, so this handler stays reachable until the method ends.
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    public unsafe void OnUmwandeln(global::ECTEngine.Buchung b, int nVorlagenSlot)
    {
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge != null && b != null)
        {
            int index = JournalAktionen.FindeBuchungIndex(JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452)), b);
            if (index >= 0 && JournalAktionen.ECT_ShowBuchungUmwandelnDialog(bridge, index, nVorlagenSlot, (HWND__*)m_hwnd) != 0)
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
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge == null)
        {
            global::System.GC.KeepAlive(this);
            return;
        }
        // The bool result decides only whether journals are refreshed.
        if (JournalAktionen.ECTBridge_LoescheBuchungenMitGruppenAbfrage(bridge, buchungen))
        {
            global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
        }
        global::System.GC.KeepAlive(this);
    }

    public unsafe void OnKopieren(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge != null && b != null)
        {
            global::ECTEngine.BuchungsDocument doc = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            doc.Buchungen.Add(buchung);
            // Sort can move the new entry, so its index is found only after sorting and
            // synchronising, never taken from the Add.
            doc.Sort();
            JournalAktionen.SynchronisiereDokument(bridge);
            int index = JournalAktionen.FindeBuchungIndex(doc, buchung);
            if (JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            else
            {
                // The position is looked up again after the dialog instead of reusing index; if
                // the copy is no longer found, nothing is removed, but the document is still
                // synchronised.
                int indexNachDialog = JournalAktionen.FindeBuchungIndex(doc, buchung);
                if (indexNachDialog >= 0)
                {
                    doc.Buchungen.RemoveAt(indexNachDialog);
                }
                JournalAktionen.SynchronisiereDokument(bridge);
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
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge != null && b != null)
        {
            global::ECTEngine.BuchungsDocument buchungsDocument = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452));
            global::ECTEngine.Buchung buchung = b.Clone();
            buchung.Uuid = global::System.Guid.NewGuid();
            // Einnahme takes the running income voucher number and any other Art takes the expense
            // one. Only the number is copied in here; this method does not advance the counter.
            buchung.Belegnummer = ((buchung.Art != global::ECTEngine.Buchungsart.Einnahme) ? buchungsDocument.LaufendeBelegnrAusgaben.ToString() : buchungsDocument.LaufendeBelegnrEinnahmen.ToString());
            buchungsDocument.Buchungen.Add(buchung);
            // Sorting happens after the Belegnummer is set, so any order that depends on it
            // already sees the new number.
            buchungsDocument.Sort();
            JournalAktionen.SynchronisiereDokument(bridge);
            int index = JournalAktionen.FindeBuchungIndex(buchungsDocument, buchung);
            if (JournalAktionen.ECT_ShowBuchungBearbeitenDialog(bridge, index, (HWND__*)m_hwnd) != 0)
            {
                global::ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            }
            else
            {
                int indexNachDialog = JournalAktionen.FindeBuchungIndex(buchungsDocument, buchung);
                if (indexNachDialog >= 0)
                {
                    buchungsDocument.Buchungen.RemoveAt(indexNachDialog);
                }
                JournalAktionen.SynchronisiereDokument(bridge);
            }
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// No dialog is shown and no journal refresh follows in this action.
    /// </summary>
    public unsafe void OnAfaAbgang(global::ECTEngine.Buchung b)
    {
        CEasyCashDocBridge* bridge = (CEasyCashDocBridge*)m_pBridge;
        if (bridge != null && b != null)
        {
            global::ECTEngine.BuchungsDocument buchungsDocument = JournalAktionen.HoleBuchungsDocument(*(int*)((nint)bridge + 80452));
            int index = JournalAktionen.FindeBuchungIndex(buchungsDocument, b);
            if (index < 0)
            {
                global::System.GC.KeepAlive(this);
                return;
            }
            // Passes the entry stored at the found index, the one FindeBuchungIndex matched, which
            // need not be the same reference as b.
            JournalAktionen.ECTBridge_FuehreAfaAbgang(bridge, buchungsDocument.Buchungen[index]);
            global::System.GC.KeepAlive(this);
        }
        else
        {
            global::System.GC.KeepAlive(this);
        }
    }
}
