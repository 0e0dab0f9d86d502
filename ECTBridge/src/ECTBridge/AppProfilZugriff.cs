namespace ECTBridge
{
    public static class AppProfilZugriff
    {
        /// <summary>Schreibt einen Integer in den Anwendungsprofil-Schlüssel.</summary>
        public static void Schreibe(string sektion, string schluessel, int wert)
        {
            // Passes the value to the native application profile through AppProfilBridge.
            AppProfilBridge.ECT_App_WriteProfileInt(sektion, schluessel, wert);
        }

        /// <summary>Liest einen Integer aus dem Anwendungsprofil-Schlüssel.</summary>
        public static int Lese(string sektion, string schluessel, int standardwert)
        {
            // The default value is handed to the native side, which decides what to return when
            // the key is absent.
            return AppProfilBridge.ECT_App_GetProfileInt(sektion, schluessel, standardwert);
        }
    }
}
