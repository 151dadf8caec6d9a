/*
 * Stand-in for the kernel32 calls this library makes, for Linux: the private profile (INI file)
 * functions, which hand the file format on to GLib's GKeyFile, and LocalFree. Mono passes the
 * profile strings as UTF-8.
 */
#include <glib.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* Copies the value, or def when the file, section or key is missing, into ret: at most size - 1
   bytes, never part of a character, then a terminator. Returns the count copied. */
int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size,
                            const char *file)
{
    GKeyFile *ini = g_key_file_new();
    gchar *value = NULL;
    if (g_key_file_load_from_file(ini, file, G_KEY_FILE_KEEP_COMMENTS, NULL))
        value = g_key_file_get_value(ini, section, key, NULL);
    const char *text = value ? value : def ? def : "";
    size_t length = strlen(text);
    if (length > (size_t)size - 1)
    {
        length = size - 1;
        while (length > 0 && (text[length] & 0xC0) == 0x80)
            length--;
    }
    memcpy(ret, text, length);
    ret[length] = '\0';
    g_free(value);
    g_key_file_free(ini);
    return (int)length;
}

/* Sets the key, creating the file or section as needed; a null value removes the key and a null
   key the section. Returns 0 when the file can't be read or written. */
int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    GKeyFile *ini = g_key_file_new();
    gboolean written = FALSE;
    if (g_key_file_load_from_file(ini, file, G_KEY_FILE_KEEP_COMMENTS, NULL) || !g_file_test(file, G_FILE_TEST_EXISTS))
    {
        if (key == NULL)
            g_key_file_remove_group(ini, section, NULL);
        else if (value == NULL)
            g_key_file_remove_key(ini, section, key, NULL);
        else
            g_key_file_set_value(ini, section, key, value);
        written = g_key_file_save_to_file(ini, file, NULL);
    }
    g_key_file_free(ini);
    return written;
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}
