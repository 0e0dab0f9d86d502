/*
 * Drives the bridge's exported entry points and journal handlers against zeroed native document
 * blocks. It checks the results on the managed engine, on the host's mappings and on the view
 * library's static answers and counters. Helpers build a document and have the bridge create its
 * host in it, and can also connect the journal so the action delegates on its JournalEmbed can be
 * raised directly. Dialog and yes/no answers are static, so each journal test starts from OK and
 * yes and sets another answer only where it checks cancelling. Refresh counts are compared with a
 * value read at the start of a test, because the counter carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ECTBridge;
using ECTEngine;
using ECTViews;
using ECTViews.Journal;
using Xunit;

namespace ECTTests
{
    /// <summary>
    /// Runs the bridge's entry points as the native program calls them. Native structure contents
    /// are laid out for 32 bits, so no assertion here reads them back.
    /// </summary>
    public class BridgeTests
    {
        /// <summary>
        /// Same block size as the example program uses; every test document is allocated at this
        /// size.
        /// </summary>
        private const int DokumentGroesse = 80456;

        private static IntPtr NeuesDokument()
        {
            IntPtr pDoc = Marshal.AllocHGlobal(DokumentGroesse);
            // AllocHGlobal leaves the memory uninitialised, so the block is overwritten with zeros
            // before the bridge creates its host in it.
            Marshal.Copy(new byte[DokumentGroesse], 0, pDoc, DokumentGroesse);
            DocBridge.ErzeugeHost(pDoc);
            return pDoc;
        }

        /// <summary>A document whose journal is connected; the document address doubles as its window.</summary>
        private static (IntPtr, BuchungsDocument, JournalEmbed) DokumentMitJournal()
        {
            // Both answers are process-wide and an earlier test may have left them false, so they
            // are reset to OK and yes before the journal is connected.
            BuchungDialog.Antwort = true;
            ViewHost.JaNeinAntwort = true;
            IntPtr pDoc = NeuesDokument();
            // Passing the document address as the window handle lets FuerFenster(pDoc) below
            // return the journal whose action delegates this connection filled in.
            BridgeExports.ECT_VerbindeJournal(pDoc, pDoc);
            return (pDoc, DocBridge.GetEngine(pDoc), JournalEmbed.FuerFenster(pDoc));
        }

        /// <summary>
        /// The group is stored in the booking's extension store under section ECT, key Gruppe; the
        /// tests read it back through Buchung.Gruppe.
        /// </summary>
        private static Buchung InGruppe(string gruppe)
        {
            var b = new Buchung { Datum = new DateTime(2024, 6, 1) };
            b.Erweiterungen.Setze("ECT", "Gruppe", gruppe);
            return b;
        }

        [Fact]
        public void SelbsttestGelingt()
        {
            Assert.Equal(0, BridgeExports.ECT_BridgeSelfTest());
        }

        /// <summary>
        /// Registration leaves a reader that is already set in place. Only after it is cleared does
        /// registration install delegates: what they write is read back, and a key never written
        /// yields the given default, here -1.
        /// </summary>
        [Fact]
        public void AppProfilLaeuftUeberDasNativeProgramm()
        {
            Func<string, string, int, int> eigenerLeser = (sektion, schluessel, vorgabe) => 42;
            FensterPosition.ProfilIntLesen = eigenerLeser;
            BridgeExports.ECTBridge_RegistriereAppProfil();
            Assert.Same(eigenerLeser, FensterPosition.ProfilIntLesen);

            FensterPosition.ProfilIntLesen = null;
            BridgeExports.ECTBridge_RegistriereAppProfil();
            FensterPosition.ProfilIntSchreiben("Journal", "Breite", 1);
            Assert.Equal(1, FensterPosition.ProfilIntLesen("Journal", "Breite", -1));
            FensterPosition.ProfilIntSchreiben("Journal", "Breite", 2);
            Assert.Equal(2, FensterPosition.ProfilIntLesen("Journal", "Breite", -1));
            Assert.Equal(-1, FensterPosition.ProfilIntLesen("Journal", "NieGeschrieben", -1));
        }

        /// <summary>
        /// The shared settings give one income account, two expense accounts, three businesses and
        /// one stock account. Its 2023 balance of -12.345 is expected back as -1235 cent, so the
        /// half cent goes away from zero.
        /// </summary>
        [Fact]
        public void EinstellungenUndBestandskontoSaldo()
        {
            ECTEngine.Einstellungen.Lade(EinstellungenUndFormularTests.SchreibeDatei(EinstellungenUndFormularTests.EinstellungenXml));
            IntPtr cent = Marshal.AllocHGlobal(4);

            Assert.Equal((1, 2, 3, 1), (BridgeExports.ECT_AnzahlEinnahmenKonten(), BridgeExports.ECT_AnzahlAusgabenKonten(),
                BridgeExports.ECT_AnzahlBetriebe(), BridgeExports.ECT_AnzahlBestandskonten()));
            Assert.Equal(1, BridgeExports.ECT_HoleBestandskontoSaldo(0, 2023, cent));
            Assert.Equal(-1235, Marshal.ReadInt32(cent));
            // A year with no balance returns 0 and writes 0; stock account indexes 1 and -1 lie
            // outside the single entry and also return 0.
            Assert.Equal(0, BridgeExports.ECT_HoleBestandskontoSaldo(0, 2022, cent));
            Assert.Equal(0, Marshal.ReadInt32(cent));
            Assert.Equal(0, BridgeExports.ECT_HoleBestandskontoSaldo(1, 2024, cent));
            Assert.Equal(0, BridgeExports.ECT_HoleBestandskontoSaldo(-1, 2024, cent));
        }

        /// <summary>
        /// The flag is fetch-and-clear: the first read after marking reports 1, the next one 0.
        /// </summary>
        [Fact]
        public void JahreswechselWirdNurEinmalGemeldet()
        {
            BridgeExports.ECT_MerkeJahreswechselNachInit();

            Assert.Equal(1, BridgeExports.ECT_HoleUndLoescheJahreswechselNachInit());
            Assert.Equal(0, BridgeExports.ECT_HoleUndLoescheJahreswechselNachInit());
        }

        /// <summary>
        /// A clone is also found at index 1, so the lookup falls back from the reference to the
        /// Uuid; a fresh booking has its own Uuid and gives -1.
        /// </summary>
        [Fact]
        public void IndexInEngineNachReferenzUndUuid()
        {
            var doc = new BuchungsDocument();
            doc.Buchungen.Add(new Buchung());
            doc.Buchungen.Add(new Buchung());

            Assert.Equal(1, BridgeExports.IndexInEngine(doc, doc.Buchungen[1]));
            Assert.Equal(1, BridgeExports.IndexInEngine(doc, doc.Buchungen[1].Clone()));
            Assert.Equal(-1, BridgeExports.IndexInEngine(doc, new Buchung()));
        }

        [Fact]
        public void EntferneNativeBuchungNimmtNurVerknuepfte()
        {
            IntPtr pDoc = NeuesDokument();
            EngineHost host = DocBridge.HoleHost(pDoc);
            var b = new Buchung();
            host.Engine.Buchungen.Add(b);
            // Writing the engine to the native side creates the mapping from booking b to the
            // native pointer used below.
            DocBridge.SchreibeEngineNachNativ(pDoc);
            IntPtr pNativ = host.GetAllMappings()[b];

            // The document pointer maps to no booking, so nothing is removed; the mapped pointer
            // removes b and drops its mapping.
            BridgeExports.ECT_EntferneNativeBuchungAusEngine(pDoc, pDoc);
            Assert.Single(host.Engine.Buchungen);

            BridgeExports.ECT_EntferneNativeBuchungAusEngine(pDoc, pNativ);
            Assert.Empty(host.Engine.Buchungen);
            Assert.Null(host.LookupManaged(pNativ));
        }

        /// <summary>
        /// Text slots are pointer-sized ANSI string pointers, and a null slot reads as an empty
        /// string; a null int array yields the requested count of zeros.
        /// </summary>
        [Fact]
        public void StringListeUndIntListeLesenNativeArrays()
        {
            IntPtr texte = Marshal.AllocHGlobal(3 * IntPtr.Size);
            Marshal.WriteIntPtr(texte, 0, Marshal.StringToHGlobalAnsi("Bank"));
            Marshal.WriteIntPtr(texte, IntPtr.Size, IntPtr.Zero);
            Marshal.WriteIntPtr(texte, 2 * IntPtr.Size, Marshal.StringToHGlobalAnsi("Kasse"));
            IntPtr zahlen = Marshal.AllocHGlobal(8);
            Marshal.Copy(new[] { 5, -7 }, 0, zahlen, 2);

            Assert.Equal(new[] { "Bank", "", "Kasse" }, BridgeExports.StringListe(texte, 3));
            Assert.Equal(new[] { 5, -7 }, BridgeExports.IntListe(zahlen, 2));
            Assert.Equal(new[] { 0, 0 }, BridgeExports.IntListe(IntPtr.Zero, 2));
        }

        /// <summary>
        /// An empty list selects nothing, so the selection stays null; otherwise the selection is
        /// the bookings' Uuids in list order.
        /// </summary>
        [Fact]
        public void MarkiereImJournalSelektiertDieUuids()
        {
            var buchungen = new List<Buchung> { new Buchung(), new Buchung() };
            JournalEmbed.SelektiereBuchungen(null);

            BridgeExports.MarkiereImJournal(new List<Buchung>());
            Assert.Null(JournalEmbed.LetzteSelektion);

            BridgeExports.MarkiereImJournal(buchungen);
            Assert.Equal(buchungen.Select(b => b.Uuid), JournalEmbed.LetzteSelektion);
        }

        /// <summary>
        /// Editing a clone with OK refreshes the journal once; with the dialog cancelled, neither
        /// converting nor editing refreshes it.
        /// </summary>
        [Fact]
        public void BearbeitenAktualisiertNurNachOk()
        {
            var (_, doc, journal) = DokumentMitJournal();
            var b = new Buchung();
            doc.Buchungen.Add(b);
            int vorher = JournalEmbed.Aktualisierungen;

            journal.Bearbeiten(b.Clone());
            Assert.Equal(vorher + 1, JournalEmbed.Aktualisierungen);

            BuchungDialog.Antwort = false;
            journal.Umwandeln(b, 2);
            journal.Bearbeiten(new Buchung());
            Assert.Equal(vorher + 1, JournalEmbed.Aktualisierungen);
        }

        /// <summary>
        /// A copy accepted with OK is appended with a new Uuid, keeps its group and gets its own
        /// native mapping; a cancelled copy adds nothing. The ECTBridge handler, bound to the
        /// document through m_pBridge, behaves the same way for both copy routes.
        /// </summary>
        [Fact]
        public void KopieBleibtNurBeiOk()
        {
            var (pDoc, doc, journal) = DokumentMitJournal();
            var b = InGruppe("G");
            doc.Buchungen.Add(b);

            journal.Kopieren(b);
            Assert.Equal(2, doc.Buchungen.Count);
            Assert.NotEqual(b.Uuid, doc.Buchungen[1].Uuid);
            Assert.Equal("G", doc.Buchungen[1].Gruppe);
            Assert.Equal(2, DocBridge.HoleHost(pDoc).GetAllMappings().Count);

            BuchungDialog.Antwort = false;
            journal.Kopieren(b);
            Assert.Equal(2, doc.Buchungen.Count);

            // The handler in the bridge's own namespace copies the same way.
            var handler = new ECTBridge.JournalEventHandler { m_pBridge = pDoc };
            handler.OnKopieren(b);
            handler.OnKopierenMitNeuerBelegnummer(b);
            Assert.Equal(2, doc.Buchungen.Count);
            BuchungDialog.Antwort = true;
            handler.OnKopieren(b);
            Assert.Equal(3, doc.Buchungen.Select(x => x.Uuid).Distinct().Count());
        }

        /// <summary>
        /// The copy of an expense takes its number from LaufendeBelegnrAusgaben, 12 here, while the
        /// original keeps "3".
        /// </summary>
        [Fact]
        public void KopieMitNeuerBelegnummer()
        {
            var (_, doc, journal) = DokumentMitJournal();
            doc.LaufendeBelegnrAusgaben = 12;
            var b = new Buchung { Art = Buchungsart.Ausgabe, Belegnummer = "3" };
            doc.Buchungen.Add(b);

            journal.KopierenMitNeuerBelegnummer(b);

            Assert.Equal(new[] { "3", "12" }, doc.Buchungen.Select(x => x.Belegnummer));
        }

        /// <summary>
        /// Deleting one booking of a group asks whether to take the whole group. Answering no
        /// removes only a; answering yes removes c and d of group H, matched through a clone's
        /// Uuid, and e with no group stays. The empty list does nothing and does not refresh, so
        /// two refreshes result.
        /// </summary>
        [Fact]
        public void LoeschenFragtNachDerGanzenGruppe()
        {
            var (_, doc, journal) = DokumentMitJournal();
            Buchung a = InGruppe("G"), b = InGruppe("G"), c = InGruppe("H"), d = InGruppe("H"), e = new Buchung();
            doc.Buchungen.AddRange(new[] { a, b, c, d, e });
            int vorher = JournalEmbed.Aktualisierungen;

            journal.LoeschenMehrere(new List<Buchung>());
            Assert.Equal(vorher, JournalEmbed.Aktualisierungen);

            ViewHost.JaNeinAntwort = false;
            journal.LoeschenMehrere(new List<Buchung> { a });
            Assert.Equal(new[] { b, c, d, e }, doc.Buchungen);

            ViewHost.JaNeinAntwort = true;
            journal.LoeschenMehrere(new List<Buchung> { c.Clone() });
            Assert.Equal(new[] { b, e }, doc.Buchungen);
            Assert.Equal(vorher + 2, JournalEmbed.Aktualisierungen);
        }

        /// <summary>
        /// The clone is matched to the engine's booking, whose useful life is cut back to its
        /// current year: AfaNr 2 of 5 years makes AfaJahre 2.
        /// </summary>
        [Fact]
        public void AfaAbgangMachtDasLaufendeJahrZumLetzten()
        {
            var (_, doc, journal) = DokumentMitJournal();
            var b = new Buchung { AfaJahre = 5, AfaNr = 2 };
            doc.Buchungen.Add(b);

            journal.AfaAbgang(b.Clone());

            Assert.Equal(2, b.AfaJahre);
        }

        /// <summary>
        /// With second argument 0 the call creates an income booking dated today, numbered from the
        /// income counter 4, which then moves to 5, and returns 1. Cancelling the template dialog
        /// with argument 1 returns 0, adds nothing and leaves the expense counter at 1.
        /// </summary>
        [Fact]
        public void NeueBuchungAusDemDialog()
        {
            var (pDoc, doc, _) = DokumentMitJournal();
            doc.LaufendeBelegnrEinnahmen = 4;

            Assert.Equal(1, BridgeExports.ECT_ShowBuchungDialog(pDoc, 0, IntPtr.Zero));
            Buchung neu = Assert.Single(doc.Buchungen);
            Assert.Equal((Buchungsart.Einnahme, "4", DateTime.Today), (neu.Art, neu.Belegnummer, neu.Datum));
            Assert.Equal(5, doc.LaufendeBelegnrEinnahmen);

            BuchungDialog.Antwort = false;
            Assert.Equal(0, BridgeExports.ECT_ShowBuchungDialogMitVorlage(pDoc, 1, IntPtr.Zero, 3));
            Assert.Single(doc.Buchungen);
            Assert.Equal(1, doc.LaufendeBelegnrAusgaben);
        }
    }
}
