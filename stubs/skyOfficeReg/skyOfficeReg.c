/*
 * Stand-in for skyOfficeReg.dll, the SybeNo printer driver's settings for each Office
 * application, which is not here. updateUserSpecificDevmode stores the three values in the file
 * devmode in the printer's folder: SYBENO_SPOOL, or the system's temporary folder when that is not
 * set. WelveVel.dll's stand-in shows them.
 */
#include <stdio.h>
#include <stdlib.h>

static const char *spoolDir(void)
{
    const char *dir = getenv("SYBENO_SPOOL");
    return dir != NULL ? dir : P_tmpdir;
}

/* 各アプリケーション用のドライバ設定を更新する */
void updateUserSpecificDevmode(int word, int excel, int ppt)
{
    char path[4096];
    FILE *f;

    snprintf(path, sizeof path, "%s/devmode", spoolDir());
    f = fopen(path, "w");
    if (f != NULL)
    {
        fprintf(f, "%d %d %d\n", word, excel, ppt);
        fclose(f);
    }
}
