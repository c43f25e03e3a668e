/*
 * Stand-in for Windows Installer's msi.dll, for the calls the install wizard (TestWizard)
 * makes to read a package (MsiOpenDatabase, MsiDatabaseOpenView, MsiViewExecute, MsiViewFetch,
 * MsiRecordGetString) and to create one (MsiCreateRecord, MsiRecordSetString,
 * MsiRecordSetInteger, MsiGetSummaryInformation, MsiSummaryInfoSetProperty,
 * MsiSummaryInfoPersist, MsiDatabaseCommit, MsiCloseHandle). Windows Installer is not on these
 * machines; the work is handed to Debian's libmsi (msitools), which reads, queries and writes
 * the same package files. A handle is the libmsi object itself. Return codes follow msi.dll: 0 is success, 259 (ERROR_NO_MORE_ITEMS) ends
 * a fetch, 234 (ERROR_MORE_DATA) a buffer too small, 110 (ERROR_OPEN_FAILED) and 1627
 * (ERROR_FUNCTION_FAILED) failures.
 */
#include <libmsi.h>
#include <stdint.h>
#include <string.h>

#define API __attribute__((visibility("default")))

enum { OK = 0, OPEN_FAILED = 110, MORE_DATA = 234, NO_MORE_ITEMS = 259, INVALID_HANDLE = 6, FUNCTION_FAILED = 1627 };

/* The persist argument is a predefined mode in msi.dll: 0 opens the package read-only, 3 and 4
   create a new one, 1 and 2 open it for changes. */
API uint32_t MsiOpenDatabase(const char *path, const char *persist, void **database)
{
    uintptr_t mode = (uintptr_t)persist;
    *database = libmsi_database_new(path, mode == 0 ? LIBMSI_DB_FLAGS_READONLY : mode >= 3 ? LIBMSI_DB_FLAGS_CREATE : 0,
                                    NULL, NULL);
    return *database ? OK : OPEN_FAILED;
}

API uint32_t MsiDatabaseCommit(void *database)
{
    if (!database) return INVALID_HANDLE;
    return libmsi_database_commit(database, NULL) ? OK : FUNCTION_FAILED;
}

API uint32_t MsiCloseHandle(void *handle)
{
    if (handle) g_object_unref(handle);
    return OK;
}

API void *MsiCreateRecord(uint32_t count)
{
    return libmsi_record_new(count);
}

/* A null or empty value makes the field null. */
API uint32_t MsiRecordSetString(void *record, int32_t field, const uint16_t *value)
{
    if (!record) return INVALID_HANDLE;
    gchar *text = value && *value ? g_utf16_to_utf8(value, -1, NULL, NULL, NULL) : NULL;
    gboolean ok = libmsi_record_set_string(record, (guint)field, text);
    g_free(text);
    return ok ? OK : FUNCTION_FAILED;
}

API uint32_t MsiRecordSetInteger(void *record, int32_t field, int32_t value)
{
    if (!record) return INVALID_HANDLE;
    return libmsi_record_set_int(record, (guint)field, value) ? OK : FUNCTION_FAILED;
}

/* The summary information of an open package; the path form (no database) is not offered. */
API uint32_t MsiGetSummaryInformation(void *database, const uint16_t *path, uint32_t updateCount, void **summary)
{
    (void)path;
    *summary = database ? libmsi_summary_info_new(database, updateCount, NULL) : NULL;
    return *summary ? OK : FUNCTION_FAILED;
}

/* The type is a VARIANT type: VT_I2 (2) and VT_I4 (3) take the number, VT_LPSTR (30) the text. */
API uint32_t MsiSummaryInfoSetProperty(void *summary, uint32_t property, uint32_t type, int32_t number, void *filetime,
                                       const uint16_t *value)
{
    (void)filetime;
    if (!summary) return INVALID_HANDLE;
    if (type != 30) return libmsi_summary_info_set_int(summary, property, number, NULL) ? OK : FUNCTION_FAILED;
    gchar *text = value ? g_utf16_to_utf8(value, -1, NULL, NULL, NULL) : g_strdup("");
    gboolean ok = libmsi_summary_info_set_string(summary, property, text, NULL);
    g_free(text);
    return ok ? OK : FUNCTION_FAILED;
}

API uint32_t MsiSummaryInfoPersist(void *summary)
{
    if (!summary) return INVALID_HANDLE;
    return libmsi_summary_info_persist(summary, NULL) ? OK : FUNCTION_FAILED;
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
