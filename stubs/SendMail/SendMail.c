/*
 * Stand-in for the maker's SendMail.dll: not the real library.
 * SendMail(address, subject, body, attachment) hands one message with its attachment to the
 * system's mail client through Simple MAPI (MAPISendMail) and returns whether that succeeded;
 * the program falls back to a mailto link when it returns false.
 * Build (Windows x64, with Debian's gcc-mingw-w64-x86-64):
 *   x86_64-w64-mingw32-gcc -shared -O2 -s -o SendMail.dll SendMail.c
 */
#include <windows.h>
#include <mapi.h>
#include <string.h>

__declspec(dllexport) BOOL __cdecl SendMail(const char *address, const char *subject, const char *body, const char *attach)
{
    HMODULE mapi = LoadLibraryA("MAPI32.DLL");
    if (mapi == NULL)
        return FALSE;
    LPMAPISENDMAIL send = (LPMAPISENDMAIL)GetProcAddress(mapi, "MAPISendMail");
    if (send == NULL)
    {
        FreeLibrary(mapi);
        return FALSE;
    }

    char to[512] = "SMTP:";
    strncat(to, address ? address : "", sizeof(to) - strlen(to) - 1);
    MapiRecipDesc recipient;
    ZeroMemory(&recipient, sizeof(recipient));
    recipient.ulRecipClass = MAPI_TO;
    recipient.lpszName = (LPSTR)(address ? address : "");
    recipient.lpszAddress = to;

    MapiFileDesc file;
    ZeroMemory(&file, sizeof(file));
    file.nPosition = (ULONG)-1;
    file.lpszPathName = (LPSTR)attach;

    MapiMessage message;
    ZeroMemory(&message, sizeof(message));
    message.lpszSubject = (LPSTR)subject;
    message.lpszNoteText = (LPSTR)body;
    message.nRecipCount = 1;
    message.lpRecips = &recipient;
    if (attach != NULL && attach[0] != '\0')
    {
        message.nFileCount = 1;
        message.lpFiles = &file;
    }

    ULONG result = send(0, 0, &message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
    FreeLibrary(mapi);
    return result == SUCCESS_SUCCESS;
}
