namespace ECTEngine
{
    /// <summary>Art einer Buchung; die Werte entsprechen denen der nativen Seite.</summary>
    public enum Buchungsart
    {
        Einnahme = 0,
        Ausgabe = 1,
    }

    /// <summary>Abstand, in dem eine Dauerbuchung ausgeführt wird.</summary>
    public enum Intervall
    {
        Monatlich = 0,
        Vierteljaehrlich = 1,
        Halbjaehrlich = 2,
        Jaehrlich = 3,
    }

    /// <summary>Genauigkeit, mit der die AfA im ersten Jahr berechnet wird.</summary>
    public enum AfaGenauigkeit
    {
        Monatsgenau = 0,
        Jahresgenau = 1,
        EntsprechendEinstellungen = 2,
    }
}
