/*
 * Plays the native program's part for a short run: creates a native document object, has the
 * bridge create its host, registers the application profile and connects the journal, then reads
 * a booking file into the host's engine and prints what the bridge and the engine report.
 * Aufruf: ECTStart <Buchungsdatei.xml> [<Formular.xml>]
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ECTBridge;
using ECTEngine;

internal static class Programm
{
    /// <summary>Reaches past the host key at offset 80452, the last field the bridge reads.</summary>
    private const int DokumentGroesse = 80456;

    private static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("Aufruf: ECTStart <Buchungsdatei.xml> [<Formular.xml>]");
            return 2;
        }

        IntPtr pDoc = Marshal.AllocHGlobal(DokumentGroesse);
        Marshal.Copy(new byte[DokumentGroesse], 0, pDoc, DokumentGroesse);
        DocBridge.ErzeugeHost(pDoc);
        BridgeExports.ECTBridge_RegistriereAppProfil();
        BridgeExports.ECT_VerbindeJournal(pDoc, pDoc);

        Console.WriteLine("Selbsttest: " + BridgeExports.ECT_BridgeSelfTest());
        Console.WriteLine("Einnahmenkonten: {0}, Ausgabenkonten: {1}, Betriebe: {2}, Bestandskonten: {3}",
            BridgeExports.ECT_AnzahlEinnahmenKonten(), BridgeExports.ECT_AnzahlAusgabenKonten(),
            BridgeExports.ECT_AnzahlBetriebe(), BridgeExports.ECT_AnzahlBestandskonten());

        try
        {
            BuchungsDocument datei = BuchungsdateiXml.LeseSammeldatei(File.ReadAllText(args[0]));
            BuchungsDocument engine = DocBridge.GetEngine(pDoc);
            engine.Jahr = datei.Jahr;
            engine.Buchungen.AddRange(datei.Buchungen);
            Console.WriteLine("Jahr: {0}, Buchungen: {1}, Einnahmen: {2:0.00} {3}",
                engine.Jahr, engine.Buchungen.Count, engine.EinnahmenSumme(0, "") / 100m, datei.Waehrung);

            if (args.Length > 1)
            {
                FormularDefinition formular = FormularDefinition.Lade(args[1]);
                Console.WriteLine(formular.Anzeigename);
                foreach (FormularFeldWert wert in FormularRechner.Berechne(engine, formular, ""))
                {
                    Console.WriteLine("  {0} {1}: {2}", wert.Feld.Id, wert.Feld.Name, wert.Text);
                }
            }
            return 0;
        }
        catch (Exception ex) when (ex is FormatException || ex is IOException)
        {
            // A bad file is the user's to fix, so only the reader's message is shown.
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}
