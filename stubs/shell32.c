/*
 * Stand-in for the shell32 calls this library makes, for Linux: SHGetFolderPathW for the
 * all-users folders, taken from the environment variables Windows keeps them in, and
 * CommandLineToArgvW with Windows' splitting rules. Strings are UTF-16.
 */
#include <glib.h>
#include <stdlib.h>
#include <string.h>

#define CSIDL_COMMON_APPDATA 0x23
#define CSIDL_COMMON_DOCUMENTS 0x2e
#define S_OK 0
#define E_FAIL ((int)0x80004005)
#define MAX_PATH 260

/* CSIDL_COMMON_DOCUMENTS is $PUBLIC/Documents and CSIDL_COMMON_APPDATA is $ProgramData; another
   folder, or the variable unset, gives E_FAIL and an empty string. */
int SHGetFolderPathW(int hwnd, int folder, int token, int flags, gunichar2 *path)
{
    const char *root;
    gchar *folderPath = NULL;
    if (folder == CSIDL_COMMON_DOCUMENTS && (root = getenv("PUBLIC")))
        folderPath = g_build_filename(root, "Documents", NULL);
    else if (folder == CSIDL_COMMON_APPDATA && (root = getenv("ProgramData")))
        folderPath = g_strdup(root);

    glong length = 0;
    gunichar2 *text = folderPath ? g_utf8_to_utf16(folderPath, -1, NULL, &length, NULL) : NULL;
    g_free(folderPath);
    path[0] = 0;
    if (text == NULL || length >= MAX_PATH)
    {
        g_free(text);
        return E_FAIL;
    }
    memcpy(path, text, (length + 1) * sizeof(gunichar2));
    g_free(text);
    return S_OK;
}

/* Blanks separate arguments and double quotes group them. Backslashes are literal except before a
   double quote: 2n of them give n and the quote groups, 2n + 1 give n and a literal quote. The
   pointers and the strings share one block, which LocalFree frees. */
gunichar2 **CommandLineToArgvW(const gunichar2 *line, int *count)
{
    size_t length = 0;
    while (line[length])
        length++;
    /* No argument is longer than the line, and each needs a blank after it but the last. */
    gunichar2 **arguments = malloc((length + 1) * (sizeof(gunichar2 *) + sizeof(gunichar2)));
    gunichar2 *out = (gunichar2 *)(arguments + length + 1);
    int argumentCount = 0;
    for (;;)
    {
        while (*line == ' ' || *line == '\t')
            line++;
        if (*line == 0)
            break;
        arguments[argumentCount++] = out;
        gboolean quoted = FALSE;
        while (*line && (quoted || (*line != ' ' && *line != '\t')))
        {
            if (*line == '\\')
            {
                size_t backslashes = 0;
                for (; *line == '\\'; line++)
                    backslashes++;
                if (*line != '"')
                    for (; backslashes > 0; backslashes--)
                        *out++ = '\\';
                else
                {
                    for (; backslashes > 1; backslashes -= 2)
                        *out++ = '\\';
                    /* An odd count escapes the quote; an even one leaves it to group below. */
                    if (backslashes == 1)
                    {
                        *out++ = '"';
                        line++;
                    }
                }
            }
            else if (*line == '"')
            {
                quoted = !quoted;
                line++;
            }
            else
                *out++ = *line++;
        }
        *out++ = 0;
    }
    *count = argumentCount;
    return arguments;
}
