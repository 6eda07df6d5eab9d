/*
 * Stand-in for WelveVel.dll, the SybeNo printer driver's library, which is a device and is not
 * here. The printer's folder is named by SYBENO_SPOOL, and is the system's temporary folder when
 * that is not set: printSybeNo copies a file there as its print job, and ShowPrintProperty writes
 * the printer's settings (that folder and the values that skyOfficeReg's stand-in stored in its
 * file devmode) to standard output in place of the driver's dialog.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

static const char *spoolDir(void)
{
    const char *dir = getenv("SYBENO_SPOOL");
    return dir != NULL ? dir : P_tmpdir;
}

/* 印刷設定ダイアログの表示: the settings go to standard output. */
void ShowPrintProperty(void)
{
    char path[4096];
    int word, excel, ppt;
    FILE *f;

    snprintf(path, sizeof path, "%s/devmode", spoolDir());
    printf("SybeNo printer folder: %s\n", spoolDir());
    f = fopen(path, "r");
    if (f != NULL && fscanf(f, "%d %d %d", &word, &excel, &ppt) == 3)
    {
        printf("Word: %d, Excel: %d, PowerPoint: %d\n", word, excel, ppt);
    }
    else
    {
        printf("No settings stored.\n");
    }
    if (f != NULL)
    {
        fclose(f);
    }
    fflush(stdout);
}

/* ファイル印刷モード: copies the file into the printer's folder under its own name; 0 when done. */
int printSybeNo(const char *filePath)
{
    const char *name = strrchr(filePath, '/');
    char target[4096], buf[8192];
    struct stat from, to;
    FILE *in, *out;
    size_t n;
    int failed = 0;

    snprintf(target, sizeof target, "%s/%s", spoolDir(), name != NULL ? name + 1 : filePath);
    if (stat(filePath, &from) == 0 && stat(target, &to) == 0 && from.st_dev == to.st_dev && from.st_ino == to.st_ino)
    {
        /* The file already stands in the printer's folder. */
        return 0;
    }
    in = fopen(filePath, "rb");
    if (in == NULL)
    {
        return 1;
    }
    out = fopen(target, "wb");
    if (out == NULL)
    {
        fclose(in);
        return 1;
    }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
    {
        failed |= fwrite(buf, 1, n, out) != n;
    }
    failed |= ferror(in);
    fclose(in);
    return (fclose(out) != 0) | failed;
}
