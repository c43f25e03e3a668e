/*
 * Stand-in for Windows Installer's msi.dll, for the calls the install wizard (006_TestWizard)
 * makes: MsiOpenDatabase, MsiDatabaseOpenView, MsiViewExecute, MsiViewFetch and
 * MsiRecordGetString. Windows Installer is not on these machines; the work is handed to
 * Debian's libmsi (msitools), which reads and queries the same package files. A handle is the
 * libmsi object itself. Return codes follow msi.dll: 0 is success, 259 (ERROR_NO_MORE_ITEMS) ends
 * a fetch, 234 (ERROR_MORE_DATA) a buffer too small, 110 (ERROR_OPEN_FAILED) and 1627
 * (ERROR_FUNCTION_FAILED) failures.
 */
#include <libmsi.h>
#include <stdint.h>
#include <string.h>

#define API __attribute__((visibility("default")))

enum { OK = 0, OPEN_FAILED = 110, MORE_DATA = 234, NO_MORE_ITEMS = 259, INVALID_HANDLE = 6, FUNCTION_FAILED = 1627 };

/* The persist argument is a predefined mode in msi.dll; 0 opens the package read-only. */
API uint32_t MsiOpenDatabase(const char *path, const char *persist, void **database)
{
    (void)persist;
    *database = libmsi_database_new(path, LIBMSI_DB_FLAGS_READONLY, NULL, NULL);
    return *database ? OK : OPEN_FAILED;
}

API uint32_t MsiDatabaseOpenView(void *database, const uint16_t *query, void **view)
{
    if (!database) return INVALID_HANDLE;
    gchar *text = g_utf16_to_utf8(query, -1, NULL, NULL, NULL);
    *view = libmsi_query_new(database, text, NULL);
    g_free(text);
    return *view ? OK : FUNCTION_FAILED;
}

API uint32_t MsiViewExecute(void *view, void *record)
{
    if (!view) return INVALID_HANDLE;
    return libmsi_query_execute(view, record, NULL) ? OK : FUNCTION_FAILED;
}

API uint32_t MsiViewFetch(void *view, void **record)
{
    if (!view) return INVALID_HANDLE;
    *record = libmsi_query_fetch(view, NULL);
    return *record ? OK : NO_MORE_ITEMS;
}

/* Copies field `field` as UTF-16; *size is the buffer's capacity in characters on the way in
   and the value's length on the way out. */
API uint32_t MsiRecordGetString(void *record, int32_t field, uint16_t *buffer, uint32_t *size)
{
    if (!record) return INVALID_HANDLE;
    gchar *value = libmsi_record_get_string(record, (guint)field);
    glong length = 0;
    gunichar2 *text = g_utf8_to_utf16(value ? value : "", -1, NULL, &length, NULL);
    uint32_t capacity = *size;
    uint32_t rc = (uint32_t)length < capacity ? OK : MORE_DATA;
    if (buffer && capacity > 0) {
        uint32_t n = (uint32_t)length < capacity ? (uint32_t)length : capacity - 1;
        memcpy(buffer, text, n * sizeof(uint16_t));
        buffer[n] = 0;
    }
    *size = (uint32_t)length;
    g_free(text);
    g_free(value);
    return rc;
}
