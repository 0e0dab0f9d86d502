/*
 * Checks the booking file reader and writer, income sums, the pipe-separated extension format and
 * net rounding, all on documents built in memory. The round trip uses one example document holding
 * an AfA booking, an income booking, a standing order and a document extension. Writing what was
 * read must reproduce the first text exactly. Malformed files must fail with FormatException.
 */
using System;
using ECTEngine;
using Xunit;

namespace ECTTests
{
    public class BuchungsdateiTests
    {
        /// <summary>
        /// Fills every field the round trip checks: AfA settings, a multi-line description, a group
        /// extension, a negative standing-order amount and a document-level extension.
        /// </summary>
        private static BuchungsDocument BeispielDokument()
        {
            var doc = new BuchungsDocument { Jahr = 2024, LaufendeBelegnrEinnahmen = 5, UrspruenglicheWaehrung = "DEM" };
            doc.Erweiterungen.Setze("Plugin", "Stand", "3");
            doc.Buchungen.Add(new Buchung
            {
                Art = Buchungsart.Ausgabe, Datum = new DateTime(2024, 5, 2), Konto = "Computer",
                BruttoBetrag = Betrag.AusCent(238000, 19000), Beschreibung = "Notebook\nmit Tasche",
                AfaJahre = 3, AfaNr = 2, AfaRestwertCent = 150, AfaDegressiv = true, AfaSatz = 25,
                AfaGenauigkeit = AfaGenauigkeit.Jahresgenau,
            });
            doc.Buchungen[0].Erweiterungen.Setze("ECT", "Gruppe", "G1");
            doc.Buchungen.Add(new Buchung
            {
                Art = Buchungsart.Einnahme, Datum = new DateTime(2024, 1, 3), Konto = "Erlöse",
                BruttoBetrag = Betrag.AusCent(11900, 19000), Belegnummer = "E1", Betrieb = "Laden",
            });
            doc.Dauerbuchungen.Add(new Dauerbuchung
            {
                Art = Buchungsart.Ausgabe, BruttoBetrag = Betrag.AusCent(-5000, 7000), Intervall = Intervall.Halbjaehrlich,
                VonDatum = new DateTime(2024, 1, 1), BisDatum = new DateTime(2024, 12, 31), Buchungstag = 15,
                AusgefuehrtBis = new DateTime(2024, 6, 15, 8, 30, 0), Konto = "Miete", Bestandskonto = "Bank",
            });
            return doc;
        }

        [Fact]
        public void SammeldateiUeberstehtSchreibenUndLesen()
        {
            BuchungsDocument original = BeispielDokument();
            string text = BuchungsdateiXml.SchreibeSammeldatei(original);

            BuchungsDocument gelesen = BuchungsdateiXml.LeseSammeldatei(text);

            Assert.Equal(text, BuchungsdateiXml.SchreibeSammeldatei(gelesen));
            // The May expense comes back second, after the January income, so its index differs
            // from the order of insertion; the Uuid confirms it is the same booking.
            Buchung afa = gelesen.Buchungen[1];
            Assert.Equal(original.Buchungen[0].Uuid, afa.Uuid);
            Assert.Equal((3, 2, 150, true, 25, AfaGenauigkeit.Jahresgenau),
                (afa.AfaJahre, afa.AfaNr, afa.AfaRestwertCent, afa.AfaDegressiv, afa.AfaSatz, afa.AfaGenauigkeit));
            Assert.Equal("G1", afa.Gruppe);
            Assert.Equal("Notebook\nmit Tasche", afa.Beschreibung);
            Assert.Equal(Betrag.AusCent(-5000, 7000), gelesen.Dauerbuchungen[0].BruttoBetrag);
            Assert.Equal(Intervall.Halbjaehrlich, gelesen.Dauerbuchungen[0].Intervall);
            Assert.Equal("3", gelesen.Erweiterungen.Hole("Plugin", "Stand", ""));
        }

        /// <summary>
        /// A booking with default AfA values writes no AfA element, and reading the file does not
        /// add one.
        /// </summary>
        [Fact]
        public void NeueBuchungOhneAfaBleibtNachDemLesenGleich()
        {
            var doc = new BuchungsDocument();
            doc.Buchungen.Add(new Buchung { Datum = new DateTime(2024, 2, 1) });
            string text = BuchungsdateiXml.SchreibeSammeldatei(doc);

            Assert.DoesNotContain("<AfA", text);
            Assert.Equal(text, BuchungsdateiXml.SchreibeSammeldatei(BuchungsdateiXml.LeseSammeldatei(text)));
        }

        /// <summary>
        /// The rejected cases are a foreign root element, Format 2, the same booking Id twice, and
        /// a Brutto value with a thousands separator.
        /// </summary>
        [Theory]
        [InlineData("<Andere Format=\"1\"><Dokument Jahr=\"2024\"/></Andere>")]
        [InlineData("<ECTBuchungsdatei Format=\"2\"><Dokument Jahr=\"2024\"/></ECTBuchungsdatei>")]
        [InlineData("<ECTBuchungsdatei><Dokument Jahr=\"2024\"/><Buchungen>"
            + "<Buchung Id=\"6f9619ff-8b86-d011-b42d-00c04fc964ff\" Art=\"Einnahme\" Datum=\"2024-01-01\"/>"
            + "<Buchung Id=\"6f9619ff-8b86-d011-b42d-00c04fc964ff\" Art=\"Einnahme\" Datum=\"2024-01-02\"/>"
            + "</Buchungen></ECTBuchungsdatei>")]
        [InlineData("<ECTBuchungsdatei><Dokument Jahr=\"2024\"/><Buchungen>"
            + "<Buchung Id=\"6f9619ff-8b86-d011-b42d-00c04fc964ff\" Art=\"Einnahme\" Datum=\"2024-01-01\" Brutto=\"1,000.00\"/>"
            + "</Buchungen></ECTBuchungsdatei>")]
        public void LesenWeistFehlerhafteDateienZurueck(string xml)
        {
            Assert.Throws<FormatException>(() => BuchungsdateiXml.LeseSammeldatei(xml));
        }

        /// <summary>
        /// Month 0 means the whole year and "" means every business; bookings with no Art set count
        /// as income, while the expense is left out. With rate 0, gross equals net: 1000+200+30
        /// gives 1230, March alone 1200, Laden 1030 and Laden in March 1000.
        /// </summary>
        [Fact]
        public void EinnahmenSummeNachMonatUndBetrieb()
        {
            var doc = new BuchungsDocument();
            doc.Buchungen.Add(new Buchung { Datum = new DateTime(2024, 3, 1), BruttoBetrag = Betrag.AusCent(1000, 0), Betrieb = "Laden" });
            doc.Buchungen.Add(new Buchung { Datum = new DateTime(2024, 3, 9), BruttoBetrag = Betrag.AusCent(200, 0), Betrieb = "Praxis" });
            doc.Buchungen.Add(new Buchung { Datum = new DateTime(2024, 4, 1), BruttoBetrag = Betrag.AusCent(30, 0), Betrieb = "Laden" });
            doc.Buchungen.Add(new Buchung { Art = Buchungsart.Ausgabe, Datum = new DateTime(2024, 3, 1), BruttoBetrag = Betrag.AusCent(4, 0) });

            Assert.Equal(1230, doc.EinnahmenSumme(0, ""));
            Assert.Equal(1200, doc.EinnahmenSumme(3, ""));
            Assert.Equal(1030, doc.EinnahmenSumme(0, "Laden"));
            Assert.Equal(1000, doc.EinnahmenSumme(3, "Laden"));
        }

        /// <summary>
        /// Sections are separated by "||" and entries within a section by "|". Each entry splits at
        /// its first "=", so k2 keeps "x=y" and leer keeps an empty value rather than the default.
        /// The text is written back unchanged, and an empty text yields no entries.
        /// </summary>
        [Fact]
        public void PipeFormatBehaeltJedenEintrag()
        {
            string text = "A|k1=v1|k2=x=y||B|leer=||";

            ErweiterungStore store = ErweiterungStore.AusPipeFormat(text);

            Assert.Equal("x=y", store.Hole("A", "k2", ""));
            Assert.Equal("", store.Hole("B", "leer", "fehlt"));
            Assert.Equal(text, store.ZuPipeFormat());
            Assert.Empty(ErweiterungStore.AusPipeFormat("").Alle());
        }

        /// <summary>
        /// The expectations fit net = gross × 100000 / (100000 + rate). 11900 at 19000 gives
        /// exactly 10000, and -1000 at 7000 gives -934.58, which rounds away from zero to -935.
        /// </summary>
        [Fact]
        public void NettoBetragRundetKaufmaennisch()
        {
            Assert.Equal(10000, Betrag.AusCent(11900, 19000).NettoInCent);
            Assert.Equal(-935, Betrag.AusCent(-1000, 7000).NettoInCent);
        }
    }
}
