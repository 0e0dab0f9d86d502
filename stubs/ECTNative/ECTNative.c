/*
 * STAND-IN for the native 32-bit Windows program that loads the bridge and exports these
 * functions to it. Only the application profile does real work: values are kept per section and
 * key in a plain text file (ECT_PROFIL, else ECTProfil.txt in the working folder), one
 * "section<TAB>key<TAB>value" line each, so they outlast the process. Everything else is plain:
 * zeroed objects large enough for 64-bit pointer writes at the 32-bit offsets, nothing the
 * bridge built is freed, and success is returned.
 * Build: gcc -shared -fPIC -o libECTNative.so ECTNative.c
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define OBJEKTGROESSE 128
#define ZEILENLAENGE 1024

static const char *profil_datei(void)
{
    const char *pfad = getenv("ECT_PROFIL");
    return pfad ? pfad : "ECTProfil.txt";
}

/* When the line is "section\tkey\tvalue", stores the value and returns 1; else 0. */
static int profil_suche(const char *zeile, const char *sektion, const char *schluessel, int *wert)
{
    char kopf[ZEILENLAENGE];
    snprintf(kopf, sizeof kopf, "%s\t%s\t", sektion, schluessel);
    if (strncmp(zeile, kopf, strlen(kopf)) != 0)
        return 0;
    *wert = atoi(zeile + strlen(kopf));
    return 1;
}

int ECT_App_GetProfileInt(const char *sektion, const char *schluessel, int standardwert)
{
    char zeile[ZEILENLAENGE];
    int wert = standardwert;
    FILE *f = fopen(profil_datei(), "r");
    if (!f)
        return standardwert;
    while (fgets(zeile, sizeof zeile, f))
        profil_suche(zeile, sektion, schluessel, &wert);
    fclose(f);
    return wert;
}

void ECT_App_WriteProfileInt(const char *sektion, const char *schluessel, int wert)
{
    /* Rewrites the file without the old line and appends the new one. */
    char zeile[ZEILENLAENGE], *rest = NULL;
    size_t laenge = 0;
    int alt;
    FILE *f = fopen(profil_datei(), "r");
    FILE *puffer = open_memstream(&rest, &laenge);
    if (f)
    {
        while (fgets(zeile, sizeof zeile, f))
            if (!profil_suche(zeile, sektion, schluessel, &alt))
                fputs(zeile, puffer);
        fclose(f);
    }
    fclose(puffer);
    f = fopen(profil_datei(), "w");
    if (f)
    {
        fwrite(rest, 1, laenge, f);
        fprintf(f, "%s\t%s\t%d\n", sektion, schluessel, wert);
        fclose(f);
    }
    free(rest);
}

void *NeueNativeBuchung(void)
{
    return calloc(1, OBJEKTGROESSE);
}

void *NeueNativeDauerbuchung(void)
{
    return calloc(1, OBJEKTGROESSE);
}

void SetzeCStringMember(void *objekt, int offset, const char *text)
{
    *(char **)((char *)objekt + offset) = strdup(text ? text : "");
}

void ErsetzeNativeListen(void *dokument, void *einnahmen, void *ausgaben, void *dauerbuchungen)
{
    *(void **)((char *)dokument + 216) = einnahmen;
    *(void **)((char *)dokument + 220) = ausgaben;
    *(void **)((char *)dokument + 228) = dauerbuchungen;
}

void NativSerialize(void *dokument, void *archiv)
{
}

int NativNeuesDokument(void *dokument)
{
    return 1;
}

int NativDokumentSpeichern(void *dokument, const char *pfad)
{
    return 1;
}
