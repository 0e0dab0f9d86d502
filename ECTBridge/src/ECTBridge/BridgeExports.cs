/*
 * These are entry points the native side calls to reach the managed engine. Most of them take the
 * native document pointer and use DocBridge to find its EngineHost. They then either copy native
 * fields into the engine, drop a linked booking, or, on the dialog path, add a booking and write
 * the whole engine back into the native lists. Other members read native pointer and int arrays,
 * report settings counts and account balances, and run a self-test. The static flag is set by
 * ECT_MerkeJahreswechselNachInit, and ECT_HoleUndLoescheJahreswechselNachInit reads it and clears
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ECTEngine;

namespace ECTBridge
{
    /// <summary>Von der nativen Seite aufgerufene Einstiegspunkte der Bridge.</summary>
    public static partial class BridgeExports
    {
        /// <summary>
        /// Static, so one flag serves all documents; the read in
        /// ECT_HoleUndLoescheJahreswechselNachInit consumes it.
        /// </summary>
        private static bool _jahreswechselNachInit;

        public static void ECT_SpiegleNativeDokumentfelderInEngine(IntPtr pDoc)
        {
            IntPtr pBridge = DocBridge.AlsBridge(pDoc);
            // A document without a created host reads back a key that maps to no host, so HoleHost
            // returns null. SpiegleDokumentfelder dereferences the host unchecked, so this test
            // keeps it from throwing.
            if (pBridge != IntPtr.Zero && DocBridge.HoleHost(pBridge) != null)
            {
                DocBridge.SpiegleDokumentfelder(pBridge);
            }
        }

        public static void ECT_EntferneNativeBuchungAusEngine(IntPtr pDoc, IntPtr pNative)
        {
            IntPtr pBridge = DocBridge.AlsBridge(pDoc);
            if (pBridge != IntPtr.Zero)
            {
                // EntferneManaged returns 0 when the native node is not linked to any managed
                // booking; that result is discarded here.
                DocBridge.EntferneManaged(pBridge, pNative);
            }
        }

        /// <summary>Prüft Betrag, Erweiterungen und Summenbildung der Engine; 0 = ok, sonst Nummer des Fehlschlags, -1 bei Ausnahme.</summary>
        public static int ECT_BridgeSelfTest()
        {
            try
            {
                // The check expects a gross of 11900 cents with this rate argument to give a net
                // of 10000, i.e. 11900 / 1.19.
                Betrag betrag = Betrag.AusCent(11900, 19000);
                if (betrag.InCent != 11900)
                    return 1;
                if (betrag.NettoInCent != 10000L)
                    return 2;

                // The string holds the section TestDLL with two key=value pairs. The test checks a
                // lookup and that serializing back keeps Key1=Wert1.
                ErweiterungStore store = ErweiterungStore.AusPipeFormat("TestDLL|Key1=Wert1|Key2=Wert2||");
                if (store.Hole("TestDLL", "Key1", "") != "Wert1")
                    return 3;
                if (!store.ZuPipeFormat().Contains("Key1=Wert1"))
                    return 4;

                BuchungsDocument doc = new BuchungsDocument();
                doc.Jahr = 2024;
                Buchung buchung = new Buchung();
                buchung.Art = Buchungsart.Einnahme;
                buchung.BruttoBetrag = Betrag.AusCent(119000, 19000);
                buchung.Datum = new DateTime(2024, 3, 15);
                buchung.Konto = "Erlöse";
                doc.Buchungen.Add(buchung);
                // The only booking is an income of 119000 cents, so the sum under these arguments
                // must equal that gross amount.
                if (doc.EinnahmenSumme(0, "") != 119000)
                    return 5;

                return 0;
            }
            catch (Exception)
            {
                // Any exception counts as failure, distinct from the check numbers 1 to 5.
                return -1;
            }
        }

        /// <summary>Position einer Buchung in der Engine, zuerst per Referenz, dann per Uuid; -1 wenn nicht gefunden.</summary>
        public static int IndexInEngine(BuchungsDocument eng, Buchung b)
        {
            if (eng == null || b == null)
                return -1;

            // This catches the case where b is an object held in the engine list.
            int index = eng.Buchungen.IndexOf(b);
            if (index >= 0)
                return index;

            // This is a fallback for a different object with the same Uuid; the first match wins.
            for (int i = 0; i < eng.Buchungen.Count; i++)
            {
                if (eng.Buchungen[i].Uuid == b.Uuid)
                    return i;
            }
            return -1;
        }

        public static void ECTBridge_RegistriereAppProfil()
        {
            // Registration happens once; if a reader is already set, both delegates stay as they
            // are.
            if (ECTViews.FensterPosition.ProfilIntLesen == null)
            {
                ECTViews.FensterPosition.ProfilIntLesen = new Func<string, string, int, int>(AppProfilZugriff.Lese);
                ECTViews.FensterPosition.ProfilIntSchreiben = new Action<string, string, int>(AppProfilZugriff.Schreibe);
            }
        }

        /// <summary>Vergleicht die managed berechneten Formularwerte mit den nativen Werten und gibt die Anzahl der Differenzen zurück.</summary>
        public static int ECT_FormularVergleichsdump(IntPtr pDocBridge, IntPtr pszEcfPfad, IntPtr pszBetriebFilter, IntPtr pszNativWerte)
        {
            try
            {
                // This returns -1 just like an exception, so callers cannot tell a missing
                // argument from a failure.
                if (pDocBridge == IntPtr.Zero || pszEcfPfad == IntPtr.Zero)
                    return -1;

                // The engine is rebuilt from the native document first, so the managed values come
                // from current data; this also replaces all host links.
                DocBridge.SyncFromNative(pDocBridge);
                BuchungsDocument engine = DocBridge.GetEngine(pDocBridge);
                FormularDefinition formular = FormularDefinition.Lade(BridgeHelpers.ReadCString(pszEcfPfad));
                string filter = BridgeHelpers.ReadCString(pszBetriebFilter);
                IReadOnlyList<FormularFeldWert> werte = FormularRechner.Berechne(engine, formular, filter);
                // Native values are newline-separated and matched by position. A null pointer
                // reads as an empty string and yields one empty entry. A trailing newline adds an
                // empty last entry, which counts as an extra field.
                string[] nativ = BridgeHelpers.ReadCString(pszNativWerte).Split('\n');
                int differenzen = 0;

                Debug.WriteLine(string.Format("ECT_FormularVergleichsdump: '{0}' Filter '{1}' -- {2} Felder managed, {3} nativ",
                    formular.Anzeigename, filter, werte.Count, nativ.Length));

                for (int i = 0; i < werte.Count; i++)
                {
                    string managedWert = werte[i].Text;
                    // A missing native entry gets a placeholder that never equals a computed text,
                    // so it counts as a difference.
                    string nativWert = i < nativ.Length ? nativ[i] : "<fehlt>";
                    if (!string.Equals(managedWert, nativWert))
                    {
                        differenzen++;
                        Debug.WriteLine(string.Format("  DIFF Feld {0} ({1}): nativ '{2}' managed '{3}'",
                            werte[i].Feld.Id, werte[i].Feld.Name, nativWert, managedWert));
                    }
                }

                // Surplus native lines each count once. For example, 3 managed fields and 5 native
                // lines with the first 3 equal give 2.
                if (nativ.Length > werte.Count)
                {
                    differenzen += nativ.Length - werte.Count;
                    Debug.WriteLine(string.Format("  DIFF: nativ hat {0} Felder mehr", nativ.Length - werte.Count));
                }

                Debug.WriteLine(string.Format("ECT_FormularVergleichsdump: {0} Differenzen", differenzen));
                return differenzen;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("ECT_FormularVergleichsdump: Fehler " + ex.Message);
                return -1;
            }
        }

        /// <summary>Markiert die angegebenen Buchungen im Journal.</summary>
        public static void MarkiereImJournal(IReadOnlyList<Buchung> buchungen)
        {
            if (buchungen == null || buchungen.Count == 0)
                return;

            // The journal selects by Uuid, so only the ids are passed on.
            List<Guid> uuids = new List<Guid>();
            foreach (Buchung b in buchungen)
                uuids.Add(b.Uuid);
            ECTViews.Journal.JournalEmbed.SelektiereBuchungen(uuids);
        }

        public static int ECT_ShowBuchungDialog(IntPtr pDocBridge, int bAusgaben, IntPtr hWndOwner)
        {
            // -1 means no template.
            return ZeigeBuchungDialog(pDocBridge, bAusgaben, hWndOwner, -1);
        }

        public static int ECT_ShowBuchungDialogMitVorlage(IntPtr pDocBridge, int bAusgaben, IntPtr hWndOwner, int nVorlagenSlot)
        {
            return ZeigeBuchungDialog(pDocBridge, bAusgaben, hWndOwner, nVorlagenSlot);
        }

        /// <summary>
        /// Erfasst eine neue Buchung im Buchungsdialog (nVorlagenSlot -1: ohne Vorlage); 1 wenn sie
        /// mit OK übernommen wurde, sonst 0.
        /// </summary>
        private static int ZeigeBuchungDialog(IntPtr pDocBridge, int bAusgaben, IntPtr hWndOwner, int nVorlagenSlot)
        {
            EngineHost host = DocBridge.HoleHost(pDocBridge);
            // Without a host nothing is shown and 0 is returned.
            if (host == null)
                return 0;

            BuchungsDocument doc = host.Engine;
            Buchung buchung = new Buchung();
            buchung.Art = bAusgaben != 0 ? Buchungsart.Ausgabe : Buchungsart.Einnahme;
            buchung.Datum = DateTime.Today;
            // The proposed voucher number is the current counter for the chosen kind. Cancelling
            // the dialog returns 0 with nothing added and the counter unchanged.
            buchung.Belegnummer = (bAusgaben != 0 ? doc.LaufendeBelegnrAusgaben : doc.LaufendeBelegnrEinnahmen).ToString();
            if (!ECTViews.BuchungDialog.Zeige(buchung, nVorlagenSlot, hWndOwner))
                return 0;

            // The running voucher number advances only for a booking that was really added.
            doc.Buchungen.Add(buchung);
            if (bAusgaben != 0)
                doc.LaufendeBelegnrAusgaben++;
            else
                doc.LaufendeBelegnrEinnahmen++;
            // Sorting happens before the write-back, so the rebuilt native lists keep the engine
            // order.
            doc.Sort();
            // This rebuilds all native lists, relinks the host and writes the counters. The
            // incremented counter therefore reaches the native document here.
            DocBridge.SchreibeEngineNachNativ(pDocBridge);
            ECTViews.Journal.JournalEmbed.AktualisiereAlle(null);
            return 1;
        }

        /// <summary>Aufruf der nativen Seite beim Öffnen des Journals eines Dokumentfensters: verbindet dessen Aktionen mit der Bridge.</summary>
        public static void ECT_VerbindeJournal(IntPtr pDocBridge, IntPtr hWnd)
        {
            // Each call creates and subscribes a further handler bound to this bridge pointer and
            // window.
            global::JournalEventHandler handler = new global::JournalEventHandler();
            handler.m_pBridge = pDocBridge;
            handler.m_hwnd = hWnd;
            ECTViews.Journal.JournalEmbed journal = ECTViews.Journal.JournalEmbed.FuerFenster(hWnd);
            journal.Bearbeiten += handler.OnBearbeiten;
            journal.Umwandeln += handler.OnUmwandeln;
            journal.LoeschenMehrere += handler.OnLoeschenMehrere;
            journal.Kopieren += handler.OnKopieren;
            journal.KopierenMitNeuerBelegnummer += handler.OnKopierenMitNeuerBelegnummer;
            journal.AfaAbgang += handler.OnAfaAbgang;
        }

        /// <summary>Liest ein natives Array von char*-Zeigern; leere Zeiger werden zu Leerstrings.</summary>
        public static List<string> StringListe(IntPtr pArray, int nCount)
        {
            List<string> liste = new List<string>();
            for (int i = 0; i < nCount; i++)
            {
                // Pointers are read at steps of IntPtr.Size, so the stride follows the process
                // bitness. Null entries become empty strings, and nCount of 0 or less returns an
                // empty list without reading.
                IntPtr psz = Marshal.ReadIntPtr(pArray, i * IntPtr.Size);
                liste.Add(BridgeHelpers.ReadCString(psz));
            }
            return liste;
        }

        /// <summary>Liest ein natives int-Array; ohne Array werden Nullen geliefert.</summary>
        public static List<int> IntListe(IntPtr pArray, int nCount)
        {
            List<int> liste = new List<int>();
            for (int i = 0; i < nCount; i++)
            {
                // Elements are 4-byte ints. With no array, nCount 3 gives [0, 0, 0].
                liste.Add(pArray != IntPtr.Zero ? Marshal.ReadInt32(pArray, i * 4) : 0);
            }
            return liste;
        }

        public static void ECT_MerkeJahreswechselNachInit()
        {
            _jahreswechselNachInit = true;
        }

        public static int ECT_HoleUndLoescheJahreswechselNachInit()
        {
            // After one set, this yields 1 once and then 0 until the flag is set again.
            int ergebnis = _jahreswechselNachInit ? 1 : 0;
            _jahreswechselNachInit = false;
            return ergebnis;
        }

        public static int ECT_WpfTextfeldHatFokus()
        {
            try
            {
                // Any exception from the view host is reported as 0, i.e. no focus.
                return ECTViews.ViewHost.TextfeldHatFokus() ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static int ECT_AnzahlEinnahmenKonten()
        {
            return ECTEngine.Einstellungen.EinnahmenKonten.Count;
        }

        public static int ECT_AnzahlAusgabenKonten()
        {
            return ECTEngine.Einstellungen.AusgabenKonten.Count;
        }

        public static int ECT_AnzahlBetriebe()
        {
            return ECTEngine.Einstellungen.Betriebe.Count;
        }

        public static int ECT_AnzahlBestandskonten()
        {
            return ECTEngine.Einstellungen.Bestandskonten.Count;
        }

        /// <summary>Liefert den Saldo eines Bestandskontos für ein Jahr in Cent; 1 wenn vorhanden, sonst 0.</summary>
        public static int ECT_HoleBestandskontoSaldo(int index, int jahr, IntPtr centOut)
        {
            if (centOut == IntPtr.Zero)
                return 0;

            // Zero is written first, so every later 0 return leaves the output at 0 cents.
            Marshal.WriteInt32(centOut, 0);
            IReadOnlyList<Bestandskonto> konten = ECTEngine.Einstellungen.Bestandskonten;
            if (index < 0 || index >= konten.Count)
                return 0;

            Bestandskonto konto = konten[index];
            if (konto == null)
                return 0;

            IReadOnlyDictionary<int, decimal> saldo = konto.Saldo;
            // A year without a stored balance returns 0, not a zero balance.
            if (!saldo.ContainsKey(jahr))
                return 0;

            // The decimal balance is scaled to cents and rounded away from zero: 12.345 becomes
            // 1234.5 and then 1235, and -12.345 becomes -1235.
            Marshal.WriteInt32(centOut, (int)Math.Round(saldo[jahr] * 100m, MidpointRounding.AwayFromZero));
            return 1;
        }
    }
}
