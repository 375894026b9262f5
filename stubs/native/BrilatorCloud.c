/*
 * Stand-in for BrilatorCloud, the product's update-service client (HC_Init, HC_Release,
 * HC_CheckVersion, HC_CheckTopVersion, HC_DownLoadTopVersion; declared StdCall/Ansi in
 * BrilatorPainter/src/UI/MainForm.cs and UI/WPFCtrl/AboutWindow, IsUpdateWindow,
 * UpdateWindow .xaml.cs). The real library is not in the repository. This plain replacement
 * calls no network: it answers as a service that knows no newer version (the current version
 * is the top version) and reports every download as failed.
 *
 * How the callers read the answers:
 *   HC_CheckVersion     > 0 means "update available" (MainForm.CallBackCheckVersion,
 *                       AboutWindow.CallBackCheckVersion); 0 takes the "no update" path.
 *   HC_DownLoadTopVersion  the return value is ignored; UpdateWindow.WndProc shows the failure
 *                       when message BRILATOR_UPG_MSG (7723) arrives with wParam 1005.
 * The callers pass StringBuilders of capacity 1024; this stand-in writes at most 15 characters
 * into each.
 */
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define API __stdcall
#else
#define EXPORT __attribute__((visibility("default")))
#define API
#endif

#define OUT_CHARS 15
#define BRILATOR_UPG_MSG 7723
#define UPG_DOWNLOAD_FAILED 1005

static char lastVersion[OUT_CHARS + 1];

static void put(char *dst, const char *src)
{
    if (!dst)
        return;
    strncpy(dst, src ? src : "", OUT_CHARS);
    dst[OUT_CHARS] = '\0';
}

EXPORT int API HC_Init(const char *szAppPath)
{
    (void)szAppPath;
    return 0;
}

EXPORT int API HC_Release(void)
{
    return 0;
}

EXPORT int API HC_CheckVersion(const char *softId, const char *curVersion, char *topVersion,
                               char *downloadUrl, char *fileName, char *fileSize, char *checkSum)
{
    (void)softId;
    put(lastVersion, curVersion);
    put(topVersion, curVersion);
    put(downloadUrl, "");
    put(fileName, "");
    put(fileSize, "");
    put(checkSum, "");
    return 0; /* no newer version */
}

EXPORT int API HC_CheckTopVersion(const char *softId, char *topVersion)
{
    (void)softId;
    put(topVersion, lastVersion);
    return 0;
}

EXPORT int API HC_DownLoadTopVersion(void *hProgressWindow, const char *softId)
{
    (void)softId;
#ifdef _WIN32
    if (hProgressWindow)
        PostMessageA((HWND)hProgressWindow, BRILATOR_UPG_MSG, UPG_DOWNLOAD_FAILED, 0);
#else
    (void)hProgressWindow;
#endif
    return -1; /* nothing to download from */
}
