/*
 * Loads settings and tax forms from temporary XML files and checks the lists read, the per-field
 * net sums with and without a business filter, and the rejection of malformed form files.
 * EinstellungenXml is also loaded by BridgeTests, for the bridge's account counts and stock
 * balances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ECTEngine;
using Xunit;

// Einstellungen and the view stand-in hold process-wide state, so tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ECTTests
{
    public class EinstellungenUndFormularTests
    {
        internal static string SchreibeDatei(string inhalt)
        {
            // A fresh Guid in each file name keeps tests from reading one another's files.
            string pfad = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(pfad, inhalt);
            return pfad;
        }

        /// <summary>
        /// Balances use a period as the decimal separator; -12.345 has three places, which the
        /// bridge test expects to be rounded to cents.
        /// </summary>
        internal const string EinstellungenXml = "<Einstellungen>"
            + "<EinnahmenKonto>Erlöse</EinnahmenKonto><AusgabenKonto>Miete</AusgabenKonto><AusgabenKonto>Porto</AusgabenKonto>"
            + "<Betrieb>Laden</Betrieb><Betrieb>Praxis</Betrieb><Betrieb>Hof</Betrieb>"
            + "<Bestandskonto Name=\"Bank\"><Saldo Jahr=\"2023\" Betrag=\"-12.345\"/><Saldo Jahr=\"2024\" Betrag=\"100.5\"/></Bestandskonto>"
            + "</Einstellungen>";

        [Fact]
        public void EinstellungenKommenAusDerDatei()
        {
            ECTEngine.Einstellungen.Lade(SchreibeDatei(EinstellungenXml));

            Assert.Equal(new[] { "Erlöse" }, ECTEngine.Einstellungen.EinnahmenKonten);
            Assert.Equal(new[] { "Miete", "Porto" }, ECTEngine.Einstellungen.AusgabenKonten);
            Assert.Equal(3, ECTEngine.Einstellungen.Betriebe.Count);
            Assert.Equal("Bank", ECTEngine.Einstellungen.Bestandskonten.Single().Name);
            Assert.Equal(100.5m, ECTEngine.Einstellungen.Bestandskonten[0].Saldo[2024]);

            // Loading a path that does not exist leaves empty lists instead of failing, and
            // replaces the accounts read above.
            ECTEngine.Einstellungen.Lade(Path.Combine(Path.GetTempPath(), "fehlt-" + Guid.NewGuid() + ".xml"));

            Assert.Empty(ECTEngine.Einstellungen.EinnahmenKonten);
            Assert.Empty(ECTEngine.Einstellungen.Bestandskonten);
        }

        /// <summary>
        /// Nets per field: Erlöse 19 gives 119000 / 1.19 = 100000 cent and Erlöse 7 gives 10700 /
        /// 1.07 = 10000, together "1100,00". Porto belongs to no field, and the Miete expense
        /// counts with its stored sign as "500,00". Filtered on Laden, only the 19 percent income
        /// remains, and Miete, booked on Praxis, gives "0,00".
        /// </summary>
        [Fact]
        public void FormularSummiertNettoJeFeldMitUndOhneBetriebsfilter()
        {
            FormularDefinition formular = FormularDefinition.Lade(SchreibeDatei(
                "<Formular Anzeigename=\"EÜR\">"
                + "<Feld Id=\"14\" Name=\"Einnahmen\"><Konto>Erlöse 19</Konto><Konto>Erlöse 7</Konto></Feld>"
                + "<Feld Id=\"27\" Name=\"Miete\"><Konto>Miete</Konto></Feld>"
                + "</Formular>"));
            var doc = new BuchungsDocument();
            doc.Buchungen.Add(new Buchung { Konto = "Erlöse 19", BruttoBetrag = Betrag.AusCent(119000, 19000), Betrieb = "Laden" });
            doc.Buchungen.Add(new Buchung { Konto = "Erlöse 7", BruttoBetrag = Betrag.AusCent(10700, 7000), Betrieb = "Praxis" });
            doc.Buchungen.Add(new Buchung { Konto = "Porto", BruttoBetrag = Betrag.AusCent(85, 0), Betrieb = "Laden" });
            doc.Buchungen.Add(new Buchung { Art = Buchungsart.Ausgabe, Konto = "Miete", BruttoBetrag = Betrag.AusCent(50000, 0), Betrieb = "Praxis" });

            IReadOnlyList<FormularFeldWert> alle = FormularRechner.Berechne(doc, formular, "");
            IReadOnlyList<FormularFeldWert> laden = FormularRechner.Berechne(doc, formular, "Laden");

            Assert.Equal("EÜR", formular.Anzeigename);
            Assert.Equal(new[] { 14, 27 }, alle.Select(w => w.Feld.Id));
            Assert.Equal(new[] { "1100,00", "500,00" }, alle.Select(w => w.Text));
            Assert.Equal(new[] { "1000,00", "0,00" }, laden.Select(w => w.Text));
        }

        /// <summary>
        /// Truncated XML, a root element other than Formular and a non-numeric field Id each end in
        /// FormatException.
        /// </summary>
        [Theory]
        [InlineData("<Formular><Feld Id=\"14\"")]
        [InlineData("<Formblatt/>")]
        [InlineData("<Formular><Feld Id=\"vierzehn\"/></Formular>")]
        public void FehlerhafteFormulardateiWirdAbgewiesen(string inhalt)
        {
            Assert.Throws<FormatException>(() => FormularDefinition.Lade(SchreibeDatei(inhalt)));
        }
    }
}
