/*
 * Stand-in for mldnet17, the synchronization server's native library that the .NET script
 * plug-in (Sap.MobiLink) calls for the server's message log, to give back a connection, and
 * for the tables of a download. The server is not on these machines; this library does what the
 * plug-in asks of it:
 *   - DNetPrintError writes the message id and its arguments as a line of the log: the file
 *     MLSTUB_LOG names, or standard error. The arguments arrive without a count, so the number
 *     each id takes is listed here.
 *   - DNetFreeConnect ends the connection's transaction (what was not committed is rolled back),
 *     then disconnects and frees the ODBC connection the host opened.
 *   - The table data of a download is a list of table names; native_MakeTableInfo takes it as
 *     text, the names separated by commas, which is how the host of the tests and the example
 *     describes the tables it downloads.
 */
#include <sql.h>
#include <sqlext.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define API __attribute__((visibility("default")))

static const struct { int id, args; } s_messages[] = {
    {-10194, 1}, {-10195, 0}, {-10196, 0}, {-10197, 1}, {-10198, 2}, {-10199, 0},
    {-10200, 3}, {-10201, 3}, {-10202, 0}, {-10203, 0}, {0, 1},
};

API int32_t DNetPrintError(int32_t id, char **args)
{
    int count = 0;
    for (size_t i = 0; i < sizeof s_messages / sizeof s_messages[0]; i++)
        if (s_messages[i].id == id) count = s_messages[i].args;
    const char *path = getenv("MLSTUB_LOG");
    FILE *log = path && *path ? fopen(path, "a") : stderr;
    if (!log) return 0;
    fprintf(log, "E. %d", id);
    for (int i = 0; i < count && args; i++) fprintf(log, " <%s>", args[i] ? args[i] : "");
    fputc('\n', log);
    if (log != stderr) fclose(log);
    return 0;
}

API void DNetFreeConnect(void *factory, void **data, void **handle)
{
    (void)factory;
    if (*handle) {
        SQLEndTran(SQL_HANDLE_DBC, *handle, SQL_ROLLBACK); /* the driver does not disconnect inside one */
        SQLDisconnect(*handle);
        SQLFreeHandle(SQL_HANDLE_DBC, *handle);
    }
    *data = NULL;
    *handle = NULL;
}

typedef struct {
    int count;
    char **names;
} Tables;

API int32_t native_MakeTableInfo(void *downloadTables, void *uploadedTransaction, void **tableData, int32_t *numTables)
{
    (void)uploadedTransaction;
    Tables *t = calloc(1, sizeof *t);
    char *list = strdup(downloadTables ? (const char *)downloadTables : "");
    for (char *save = NULL, *name = strtok_r(list, ",", &save); name; name = strtok_r(NULL, ",", &save)) {
        t->names = realloc(t->names, sizeof(char *) * (size_t)(t->count + 1));
        t->names[t->count++] = strdup(name);
    }
    free(list);
    *tableData = t;
    *numTables = t->count;
    return 1;
}

API void native_FreeTableInfo(void *tableData)
{
    Tables *t = tableData;
    for (int i = 0; t && i < t->count; i++) free(t->names[i]);
    if (t) free(t->names);
    free(t);
}

API void native_GetTableNameLen(int32_t index, void *tableData, int32_t *length)
{
    Tables *t = tableData;
    *length = t && index >= 0 && index < t->count ? (int32_t)strlen(t->names[index]) : 0;
}

/* The name as UTF-16, for a buffer of at least its length plus one. */
API void native_GetTableName(int32_t index, void *tableData, uint16_t *name)
{
    Tables *t = tableData;
    const char *n = t && index >= 0 && index < t->count ? t->names[index] : "";
    size_t i = 0;
    for (; n[i]; i++) name[i] = (uint8_t)n[i];
    name[i] = 0;
}
