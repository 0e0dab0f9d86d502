using System.Linq;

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
internal static class JournalAktionen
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
