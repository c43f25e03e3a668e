/*
 * Stand-in for the native client library libadonetHDB and the database server behind it.
 *
 * The real library talks to a database server over the network; neither is on these machines.
 * This replacement exports the entry points that Sap.Data.Hana calls (PInvokeMethods64/32), with
 * the provider's struct layouts and status protocol, and runs the SQL on SQLite files:
 *   - a connection opens <HANA_STUB_DATA>/<server>/<database>.sqlite3, so every connection to the
 *     same server and database sees the same data (HANA_STUB_DATA defaults to
 *     <temp dir>/hana-stub; the database defaults to HDB);
 *   - users and passwords are kept in <HANA_STUB_DATA>/<server>/users.sqlite3; the first user
 *     to connect to a new server becomes its first user, and a wrong password is refused;
 *   - statements of the server's dialect that SQLite lacks are run here: SET SCHEMA, SET
 *     TRANSACTION, COMMIT, ROLLBACK, LOCK TABLE, ALTER USER ... PASSWORD, the DUMMY table,
 *     CURRENT_IDENTITY_VALUE(), ::ROWCOUNT, SELECT TOP n, typed literals and identity columns;
 *     LIKE is case-sensitive, as the server's is.
 * Status protocol: 0 is success, a positive value is the id of an exception object read with
 * HanaException_*, and -1 from an execute asks the caller to prepare again.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <pthread.h>
#include <sqlite3.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

/* Layouts shared with the managed side (005 HanaDataItem.cs and the files beside it). */
typedef struct { int32_t HanaDataType, Length, IsNull, IsDefault; void *Value; int32_t BufferLength; } HanaDataItem;
typedef struct { int32_t Ordinal; HanaDataItem Value; } HanaValue;
typedef struct { int32_t Ordinal; char *Name; int32_t Direction, IsNullable, Size, Precision, Scale; HanaDataItem Value; } HanaParameterDM;
typedef struct { int32_t Ordinal, HanaDataType; char *ColumnName; } HanaColumnName;
typedef struct { char *Name; char *Value; } HanaConnectionProperty;
typedef struct { int16_t Year; uint16_t Month, Day; } HanaDate;
typedef struct { uint16_t Hour, Minute, Second; uint32_t Microsecond; } HanaTime;
typedef struct { int16_t Year; uint16_t Month, Day, Hour, Minute, Second; uint32_t Microsecond; } HanaDateTime;
typedef struct { uint32_t Lo, Mid, Hi; uint8_t Scale, Sign; } HanaInternalDecimal;
typedef struct {
    int32_t Ordinal, HanaDataType;
    char *ColumnName, *BaseColumnName, *BaseTableName, *BaseSchemaName;
    int32_t ColumnSize, Precision, Scale, AllowDBNull, IsKey, IsUnique, IsAutoIncrement, IsReadOnly;
} HanaColumnInfo;
typedef void (*MessageCallback)(uint8_t type, int32_t code, const char *text);

/* HanaDbType numbers (005 HanaDbType.cs); values of the HANA_C_TYPE codes are the same. */
enum { T_ALPHANUM = 1, T_BIGINT, T_BLOB, T_BOOLEAN, T_CLOB, T_DATE, T_DECIMAL, T_DOUBLE, T_INTEGER,
       T_NCLOB, T_NVARCHAR, T_REAL, T_REALVECTOR, T_SECONDDATE, T_SHORTTEXT, T_SMALLDECIMAL, T_SMALLINT,
       T_TEXT, T_TIME, T_TIMESTAMP, T_TINYINT, T_VARBINARY, T_VARCHAR };

/* Native error numbers: the managed code reacts to 139 (cancelled) and 259 (no such table). */
enum { E_GENERAL = 2, E_UNSUPPORTED = 7, E_TIMEOUT = 5, E_BUSY = 131, E_CANCELLED = 139,
       E_SYNTAX = 257, E_NO_TABLE = 259, E_NO_COLUMN = 260, E_NOT_NULL = 287, E_UNIQUE = 301,
       E_FOREIGN_KEY = 461, E_AUTH = -103, E_CLOSED = -308 };

enum { K_FREE, K_EXCEPTION, K_CONNECTION, K_COMMAND, K_READER };
enum { OP_SQL, OP_NOOP, OP_SET_SCHEMA, OP_COMMIT, OP_ROLLBACK, OP_ALTER_USER, OP_CALL, OP_CREATE_PROCEDURE,
       OP_DROP_PROCEDURE };

typedef struct { int code; char state[6]; char *text; } Error;
typedef struct { int kind; int count; Error *errors; } Exception;
typedef struct {
    int kind;
    sqlite3 *db;
    int autocommit;
    char schema[256], user[256], users_path[4096], host[256], database[256];
    MessageCallback callback;
    volatile int cancelled, timed_out;
    time_t deadline;
    void *pending; /* the asynchronous command running on `worker` */
    pthread_t worker;
} Connection;
typedef struct {
    int kind, conn, op, named, rest;
    char *sql, *arg1, *arg2;
    sqlite3_stmt *stmt;
} Command;
/* Statements of one execution, in order. */
typedef struct { sqlite3_stmt **items; int count; } Statements;
typedef struct {
    int kind, conn, ncols, pending, has_rows, next;
    int *types;
    sqlite3_stmt *stmt;
    Statements list;
} Reader;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static void **g_objects;
static int g_count, g_capacity;

static int add_object(void *obj)
{
    pthread_mutex_lock(&g_lock);
    if (g_count + 1 >= g_capacity) {
        g_capacity = g_capacity ? g_capacity * 2 : 256;
        g_objects = realloc(g_objects, sizeof(void *) * g_capacity);
    }
    int id = ++g_count; /* ids start at 1 and are never reused */
    g_objects[id] = obj;
    pthread_mutex_unlock(&g_lock);
    return id;
}

static void *get_object(int id, int kind)
{
    void *obj = NULL;
    pthread_mutex_lock(&g_lock);
    if (id > 0 && id <= g_count && g_objects[id] && *(int *)g_objects[id] == kind)
        obj = g_objects[id];
    pthread_mutex_unlock(&g_lock);
    return obj;
}

static void remove_object(int id)
{
    pthread_mutex_lock(&g_lock);
    if (id > 0 && id <= g_count)
        g_objects[id] = NULL;
    pthread_mutex_unlock(&g_lock);
}

/* ---------------------------------------------------------------- errors */

static int new_exception(int code, const char *state, const char *text)
{
    Exception *ex = calloc(1, sizeof *ex);
    ex->kind = K_EXCEPTION;
    ex->count = 1;
    ex->errors = calloc(1, sizeof(Error));
    ex->errors[0].code = code;
    snprintf(ex->errors[0].state, sizeof ex->errors[0].state, "%s", state);
    ex->errors[0].text = strdup(text);
    return add_object(ex);
}

/* Turns the connection's last SQLite error into an exception object. */
static int sqlite_exception(Connection *c)
{
    int rc = sqlite3_extended_errcode(c->db);
    const char *text = sqlite3_errmsg(c->db);
    int code = E_GENERAL;
    const char *state = "HY000";
    if ((rc & 0xff) == SQLITE_INTERRUPT) {
        code = c->timed_out ? E_TIMEOUT : E_CANCELLED;
        state = c->timed_out ? "HYT00" : "HY008";
        text = c->timed_out ? "statement timeout" : "statement cancelled";
    } else if (strstr(text, "no such table") || strstr(text, "no such view")) {
        code = E_NO_TABLE; state = "42S02";
    } else if (strstr(text, "no such column")) {
        code = E_NO_COLUMN; state = "42S22";
    } else if (strstr(text, "syntax error") || strstr(text, "incomplete input")) {
        code = E_SYNTAX; state = "42000";
    } else if (rc == SQLITE_CONSTRAINT_UNIQUE || rc == SQLITE_CONSTRAINT_PRIMARYKEY) {
        code = E_UNIQUE; state = "23000";
    } else if (rc == SQLITE_CONSTRAINT_NOTNULL) {
        code = E_NOT_NULL; state = "23000";
    } else if (rc == SQLITE_CONSTRAINT_FOREIGNKEY) {
        code = E_FOREIGN_KEY; state = "23000";
    } else if ((rc & 0xff) == SQLITE_BUSY || (rc & 0xff) == SQLITE_LOCKED) {
        code = E_BUSY;
    }
    return new_exception(code, state, text);
}

static int closed_exception(void) { return new_exception(E_CLOSED, "08003", "connection already closed"); }

API int32_t HanaException_Fini(int32_t id)
{
    Exception *ex = get_object(id, K_EXCEPTION);
    if (!ex) return 0;
    remove_object(id);
    for (int i = 0; i < ex->count; i++) free(ex->errors[i].text);
    free(ex->errors);
    free(ex);
    return 0;
}

API int32_t HanaException_GetErrorCount(int32_t id, int32_t *count)
{
    Exception *ex = get_object(id, K_EXCEPTION);
    *count = ex ? ex->count : 0;
    return 0;
}

static void copy_out(uint8_t *buf, int32_t cap, int32_t *len, const char *text)
{
    int32_t n = (int32_t)strlen(text);
    *len = n;
    if (buf && cap > 0) {
        int32_t m = n < cap - 1 ? n : cap - 1;
        memcpy(buf, text, m);
        buf[m] = 0;
    }
}

API int32_t HanaException_GetErrorInfo(int32_t id, int32_t index, int32_t *nativeError, uint8_t *bufState,
                                       int32_t capState, int32_t *lenState, uint8_t *bufMsg, int32_t capMsg,
                                       int32_t *lenMsg)
{
    Exception *ex = get_object(id, K_EXCEPTION);
    if (!ex || index < 0 || index >= ex->count) return 0;
    *nativeError = ex->errors[index].code;
    copy_out(bufState, capState, lenState, ex->errors[index].state);
    copy_out(bufMsg, capMsg, lenMsg, ex->errors[index].text);
    return 0;
}

/* ---------------------------------------------------------------- memory and start-up */

API void *Unmanaged_AllocMemory(int32_t size, void **buffer)
{
    *buffer = calloc(1, size > 0 ? (size_t)size : 1);
    return *buffer;
}

API int32_t Unmanaged_FreeMemory(void *buffer) { free(buffer); return 0; }

API int32_t Unmanaged_ZeroMemory(void *buffer, int32_t length)
{
    if (buffer && length > 0) memset(buffer, 0, (size_t)length);
    return 0;
}

static void log_message(void *arg, int code, const char *text);

API int32_t Unmanaged_Init(uint16_t *bufError, int32_t bufLenError, int32_t clientType)
{
    (void)clientType;
    sqlite3_config(SQLITE_CONFIG_LOG, log_message, NULL);
    if (sqlite3_initialize() == SQLITE_OK) return 0;
    const char *text = "SQLite could not be initialised";
    int32_t i = 0;
    for (; text[i] && i < bufLenError - 1; i++) bufError[i] = (uint16_t)text[i];
    if (bufLenError > 0) bufError[i] = 0;
    return 1;
}

API int32_t Unmanaged_Fini(void) { return 0; }

/* ---------------------------------------------------------------- the SYS catalogue */

/* The catalogue views the provider reads, as tables of an in-memory database SYS of each
   connection. They are filled from SQLite's own catalogue before each statement that names SYS;
   SCHEMA_NAME is the connection's current schema. */
static const char *CATALOGUE =
    "ATTACH ':memory:' AS SYS;"
    "CREATE TABLE SYS.DUMMY(DUMMY); INSERT INTO SYS.DUMMY VALUES ('X');"
    "CREATE TABLE SYS.M_DATABASE(DATABASE_NAME, HOST, VERSION);"
    "CREATE TABLE SYS.USERS(USER_NAME, USER_MODE, CREATOR, CREATE_TIME);"
    "CREATE TABLE SYS.TABLES(SCHEMA_NAME, TABLE_NAME, TABLE_TYPE);"
    "CREATE TABLE SYS.VIEWS(SCHEMA_NAME, VIEW_NAME, VIEW_TYPE);"
    "CREATE TABLE SYS.TABLE_COLUMNS(SCHEMA_NAME, TABLE_NAME, COLUMN_NAME, POSITION, DATA_TYPE_NAME, DEFAULT_VALUE,"
    " IS_NULLABLE, LENGTH, SCALE);"
    "CREATE TABLE SYS.VIEW_COLUMNS(SCHEMA_NAME, VIEW_NAME, COLUMN_NAME, POSITION, DATA_TYPE_NAME, DEFAULT_VALUE,"
    " IS_NULLABLE, LENGTH, SCALE);"
    "CREATE TABLE SYS.INDEXES(SCHEMA_NAME, TABLE_NAME, INDEX_NAME, INDEX_TYPE, \"CONSTRAINT\");"
    "CREATE TABLE SYS.INDEX_COLUMNS(SCHEMA_NAME, TABLE_NAME, INDEX_NAME, \"CONSTRAINT\", COLUMN_NAME, POSITION,"
    " ASCENDING_ORDER);"
    "CREATE TABLE SYS.CONSTRAINTS(SCHEMA_NAME, TABLE_NAME, CONSTRAINT_NAME, COLUMN_NAME, POSITION, IS_PRIMARY_KEY,"
    " IS_UNIQUE_KEY);"
    "CREATE TABLE SYS.REFERENTIAL_CONSTRAINTS(SCHEMA_NAME, TABLE_NAME, COLUMN_NAME, POSITION, CONSTRAINT_NAME,"
    " REFERENCED_SCHEMA_NAME, REFERENCED_TABLE_NAME, REFERENCED_COLUMN_NAME, REFERENCED_CONSTRAINT_NAME,"
    " UPDATE_RULE, DELETE_RULE);"
    "CREATE TABLE SYS.PROCEDURES(SCHEMA_NAME, PROCEDURE_NAME);"
    "CREATE TABLE SYS.FUNCTIONS(SCHEMA_NAME, FUNCTION_NAME);"
    "CREATE TABLE SYS.SCHEMAS(SCHEMA_NAME, SCHEMA_OWNER, HAS_PRIVILEGES);"
    "CREATE TABLE SYS.PROCEDURE_PARAMETERS(SCHEMA_NAME, PROCEDURE_NAME, PARAMETER_NAME, DATA_TYPE_NAME, LENGTH,"
    " SCALE, POSITION, PARAMETER_TYPE, IS_NULLABLE);"
    "CREATE TEMP VIEW HANA_STUB_OBJECTS AS SELECT name, type FROM main.sqlite_schema"
    " WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite\\_%' ESCAPE '\\' AND name NOT LIKE 'hana\\_stub\\_%' ESCAPE '\\';";

#define TYPE_NAME "upper(trim(substr(p.type, 1, instr(p.type || '(', '(') - 1)))"
#define TYPE_LENGTH "CASE WHEN instr(p.type, '(') THEN CAST(trim(substr(p.type, instr(p.type, '(') + 1)) AS INTEGER) END"
#define TYPE_SCALE "CASE WHEN instr(p.type, ',') THEN CAST(trim(substr(p.type, instr(p.type, ',') + 1)) AS INTEGER) END"
#define NULLABLE "CASE WHEN p.\"notnull\" OR p.pk THEN 'FALSE' ELSE 'TRUE' END"

static const char *REFRESH =
    "DELETE FROM SYS.TABLES; DELETE FROM SYS.VIEWS; DELETE FROM SYS.TABLE_COLUMNS; DELETE FROM SYS.VIEW_COLUMNS;"
    "DELETE FROM SYS.INDEXES; DELETE FROM SYS.INDEX_COLUMNS; DELETE FROM SYS.CONSTRAINTS;"
    "DELETE FROM SYS.REFERENTIAL_CONSTRAINTS; DELETE FROM SYS.SCHEMAS;"
    "INSERT INTO SYS.SCHEMAS VALUES ('SYS', 'SYS', 'TRUE'), (HANA_STUB_SCHEMA(), 'SYSTEM', 'TRUE');"
    "INSERT INTO SYS.TABLES SELECT HANA_STUB_SCHEMA(), name, 'ROW' FROM HANA_STUB_OBJECTS WHERE type = 'table';"
    "INSERT INTO SYS.VIEWS SELECT HANA_STUB_SCHEMA(), name, 'ROW' FROM HANA_STUB_OBJECTS WHERE type = 'view';"
    "INSERT INTO SYS.TABLE_COLUMNS SELECT HANA_STUB_SCHEMA(), t.name, p.name, p.cid + 1, " TYPE_NAME ", p.dflt_value, "
    NULLABLE ", " TYPE_LENGTH ", " TYPE_SCALE " FROM HANA_STUB_OBJECTS t, pragma_table_info(t.name) p WHERE t.type = 'table';"
    "INSERT INTO SYS.VIEW_COLUMNS SELECT HANA_STUB_SCHEMA(), t.name, p.name, p.cid + 1, " TYPE_NAME ", p.dflt_value, "
    NULLABLE ", " TYPE_LENGTH ", " TYPE_SCALE " FROM HANA_STUB_OBJECTS t, pragma_table_info(t.name) p WHERE t.type = 'view';"
    "INSERT INTO SYS.INDEXES SELECT HANA_STUB_SCHEMA(), t.name, i.name, 'BTREE', CASE WHEN i.\"unique\" THEN 'UNIQUE' END"
    " FROM HANA_STUB_OBJECTS t, pragma_index_list(t.name) i WHERE t.type = 'table' AND i.origin <> 'pk';"
    "INSERT INTO SYS.INDEXES SELECT DISTINCT HANA_STUB_SCHEMA(), t.name, 'PK_' || t.name, 'BTREE', 'PRIMARY KEY'"
    " FROM HANA_STUB_OBJECTS t, pragma_table_info(t.name) p WHERE t.type = 'table' AND p.pk > 0;"
    "INSERT INTO SYS.INDEX_COLUMNS SELECT HANA_STUB_SCHEMA(), t.name, i.name, CASE WHEN i.\"unique\" THEN 'UNIQUE' END,"
    " c.name, c.seqno + 1, CASE c.\"desc\" WHEN 1 THEN 'FALSE' ELSE 'TRUE' END"
    " FROM HANA_STUB_OBJECTS t, pragma_index_list(t.name) i, pragma_index_xinfo(i.name) c"
    " WHERE t.type = 'table' AND i.origin <> 'pk' AND c.key = 1;"
    "INSERT INTO SYS.INDEX_COLUMNS SELECT HANA_STUB_SCHEMA(), t.name, 'PK_' || t.name, 'PRIMARY KEY', p.name, p.pk, 'TRUE'"
    " FROM HANA_STUB_OBJECTS t, pragma_table_info(t.name) p WHERE t.type = 'table' AND p.pk > 0;"
    "INSERT INTO SYS.CONSTRAINTS SELECT SCHEMA_NAME, TABLE_NAME, INDEX_NAME, COLUMN_NAME, POSITION,"
    " CASE \"CONSTRAINT\" WHEN 'PRIMARY KEY' THEN 'TRUE' ELSE 'FALSE' END,"
    " CASE \"CONSTRAINT\" WHEN 'UNIQUE' THEN 'TRUE' ELSE 'FALSE' END FROM SYS.INDEX_COLUMNS WHERE \"CONSTRAINT\" IS NOT NULL;"
    "INSERT INTO SYS.REFERENTIAL_CONSTRAINTS SELECT HANA_STUB_SCHEMA(), t.name, f.\"from\", f.seq + 1,"
    " 'FK_' || t.name || '_' || f.id, HANA_STUB_SCHEMA(), f.\"table\","
    " coalesce(f.\"to\", (SELECT k.name FROM pragma_table_info(f.\"table\") k WHERE k.pk = f.seq + 1)),"
    " 'PK_' || f.\"table\", f.on_update, f.on_delete"
    " FROM HANA_STUB_OBJECTS t, pragma_foreign_key_list(t.name) f WHERE t.type = 'table';";

static void current_schema(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc; (void)argv;
    sqlite3_result_text(ctx, ((Connection *)sqlite3_user_data(ctx))->schema, -1, SQLITE_TRANSIENT);
}

/* Fills SYS.USERS from the server's users. */
static void refresh_users(Connection *c)
{
    sqlite3 *users;
    sqlite3_stmt *st, *ins;
    sqlite3_exec(c->db, "DELETE FROM SYS.USERS", 0, 0, 0);
    if (sqlite3_open_v2(c->users_path, &users, SQLITE_OPEN_READONLY, 0) == SQLITE_OK &&
        sqlite3_prepare_v2(users, "SELECT upper(name) FROM users ORDER BY name", -1, &st, 0) == SQLITE_OK) {
        sqlite3_prepare_v2(c->db, "INSERT INTO SYS.USERS VALUES (?1, 'LOCAL', 'SYSTEM', NULL)", -1, &ins, 0);
        while (sqlite3_step(st) == SQLITE_ROW) {
            sqlite3_bind_value(ins, 1, sqlite3_column_value(st, 0));
            sqlite3_step(ins);
            sqlite3_reset(ins);
        }
        sqlite3_finalize(ins);
        sqlite3_finalize(st);
    }
    sqlite3_close(users);
}

static void refresh_catalogue(Connection *c, const char *sql)
{
    if (!strcasestr(sql, "SYS.") && !strcasestr(sql, "SCHEMAS")) return;
    sqlite3_exec(c->db, REFRESH, 0, 0, 0);
    sqlite3_exec(c->db, "DELETE FROM SYS.PROCEDURES; DELETE FROM SYS.PROCEDURE_PARAMETERS;"
                        "INSERT INTO SYS.PROCEDURES SELECT schema_name, procedure_name FROM main.hana_stub_procedures;"
                        "INSERT INTO SYS.PROCEDURE_PARAMETERS SELECT * FROM main.hana_stub_procedure_parameters;"
                        "DELETE FROM SYS.FUNCTIONS;"
                        "INSERT INTO SYS.FUNCTIONS SELECT schema_name, function_name FROM main.hana_stub_functions;", 0, 0, 0);
    refresh_users(c);
}

/* ---------------------------------------------------------------- connections */

static void identity_value(sqlite3_context *ctx, int argc, sqlite3_value **argv)
{
    (void)argc; (void)argv;
    sqlite3_result_int64(ctx, sqlite3_last_insert_rowid(sqlite3_context_db_handle(ctx)));
}

static void make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p == '/') { *p = 0; mkdir(path, 0777); *p = '/'; }
    }
    mkdir(path, 0777);
}

/* A server or database name as one safe file name. */
static void file_name(char *out, size_t cap, const char *name)
{
    size_t i = 0;
    for (; name[i] && i < cap - 1; i++)
        out[i] = (isalnum((unsigned char)name[i]) || name[i] == '-' || name[i] == '.') ? name[i] : '_';
    out[i] = 0;
}

static const char *property(int n, const HanaConnectionProperty *props, const char *name)
{
    for (int i = 0; i < n; i++)
        if (props[i].Name && strcasecmp(props[i].Name, name) == 0 && props[i].Value && *props[i].Value)
            return props[i].Value;
    return NULL;
}

/* Checks the user's password; the first user of a new server is registered with it. */
static int authenticate(const char *path, const char *user, const char *password)
{
    sqlite3 *db;
    sqlite3_stmt *st;
    int ok = 0;
    if (sqlite3_open(path, &db) != SQLITE_OK) { sqlite3_close(db); return 0; }
    sqlite3_busy_timeout(db, 5000);
    sqlite3_exec(db, "CREATE TABLE IF NOT EXISTS users(name TEXT PRIMARY KEY COLLATE NOCASE, password TEXT)", 0, 0, 0);
    sqlite3_exec(db, "BEGIN IMMEDIATE", 0, 0, 0);
    sqlite3_prepare_v2(db, "INSERT INTO users SELECT ?1, ?2 WHERE NOT EXISTS (SELECT 1 FROM users)", -1, &st, 0);
    sqlite3_bind_text(st, 1, user, -1, SQLITE_TRANSIENT);
    sqlite3_bind_text(st, 2, password, -1, SQLITE_TRANSIENT);
    sqlite3_step(st);
    sqlite3_finalize(st);
    sqlite3_prepare_v2(db, "SELECT password = ?2 FROM users WHERE name = ?1", -1, &st, 0);
    sqlite3_bind_text(st, 1, user, -1, SQLITE_TRANSIENT);
    sqlite3_bind_text(st, 2, password, -1, SQLITE_TRANSIENT);
    if (sqlite3_step(st) == SQLITE_ROW) ok = sqlite3_column_int(st, 0);
    sqlite3_finalize(st);
    sqlite3_exec(db, "COMMIT", 0, 0, 0);
    sqlite3_close(db);
    return ok;
}

API int32_t HanaConnection_Open(int32_t *idConn, int32_t n, const HanaConnectionProperty *props, MessageCallback cb)
{
    const char *server = property(n, props, "SERVER");
    const char *database = property(n, props, "DATABASENAME");
    const char *user = property(n, props, "USERNAME");
    const char *password = property(n, props, "PASSWORD");
    const char *root = getenv("HANA_STUB_DATA");
    char dir[4096], part[256], path[4096], tmp[4096];

    if (!root || !*root) {
        snprintf(tmp, sizeof tmp, "%s/hana-stub", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
        root = tmp;
    }
    file_name(part, sizeof part, server ? server : "localhost");
    snprintf(dir, sizeof dir, "%s/%s", root, part);
    make_dirs(dir);

    Connection *c = calloc(1, sizeof *c);
    c->kind = K_CONNECTION;
    c->autocommit = 1;
    c->callback = cb;
    snprintf(c->users_path, sizeof c->users_path, "%s/users.sqlite3", dir);
    if (!user || !authenticate(c->users_path, user, password ? password : "")) {
        free(c);
        return new_exception(E_AUTH, "28000", "authentication failed: user or password not correct");
    }
    snprintf(c->user, sizeof c->user, "%s", user);
    for (char *p = c->user; *p; p++) *p = (char)toupper((unsigned char)*p);
    snprintf(c->schema, sizeof c->schema, "%s", c->user);

    snprintf(c->host, sizeof c->host, "%s", server ? server : "localhost");
    if (strchr(c->host, ':')) *strchr(c->host, ':') = 0;
    snprintf(c->database, sizeof c->database, "%s", database ? database : "HDB");
    file_name(part, sizeof part, c->database);
    snprintf(path, sizeof path, "%s/%s.sqlite3", dir, part);
    if (sqlite3_open_v2(path, &c->db, SQLITE_OPEN_READWRITE | SQLITE_OPEN_CREATE | SQLITE_OPEN_FULLMUTEX, 0) != SQLITE_OK) {
        int ex = sqlite_exception(c);
        sqlite3_close(c->db);
        free(c);
        return ex;
    }
    sqlite3_busy_timeout(c->db, 10000);
    sqlite3_exec(c->db, "PRAGMA journal_mode=WAL; PRAGMA foreign_keys=ON; PRAGMA case_sensitive_like=ON;"
                        "CREATE TEMP VIEW DUMMY AS SELECT 'X' AS DUMMY;", 0, 0, 0);
    sqlite3_create_function_v2(c->db, "CURRENT_IDENTITY_VALUE", 0, SQLITE_UTF8, 0, identity_value, 0, 0, 0);
    sqlite3_create_function_v2(c->db, "HANA_STUB_SCHEMA", 0, SQLITE_UTF8, c, current_schema, 0, 0, 0);
    sqlite3_exec(c->db, CATALOGUE, 0, 0, 0);
    char *row = sqlite3_mprintf("INSERT INTO SYS.M_DATABASE VALUES (%Q, %Q, sqlite_version() || '.0.0')",
                                c->database, c->host);
    sqlite3_exec(c->db, row, 0, 0, 0);
    sqlite3_free(row);
    *idConn = add_object(c);
    return 0;
}

static int end_direct(int32_t idConn, int32_t *outCount, HanaValue **out, int32_t *idReader, int32_t *rowCount);
API int32_t HanaCommand_FreeOutputParameterValues(int32_t count, HanaValue *values);

/* Finalizes the statements of the connection's commands and readers, all of them or only the
   readers'. */
static void finalize_statements(int conn, int readers_only)
{
    pthread_mutex_lock(&g_lock);
    for (int i = 1; i <= g_count; i++) {
        int *obj = g_objects[i];
        if (obj && *obj == K_READER && ((Reader *)obj)->conn == conn) {
            sqlite3_finalize(((Reader *)obj)->stmt);
            ((Reader *)obj)->stmt = NULL;
        } else if (obj && *obj == K_COMMAND && !readers_only && ((Command *)obj)->conn == conn) {
            sqlite3_finalize(((Command *)obj)->stmt);
            ((Command *)obj)->stmt = NULL;
        }
    }
    pthread_mutex_unlock(&g_lock);
}

API int32_t HanaConnection_Close(int32_t id)
{
    Connection *c = get_object(id, K_CONNECTION);
    if (!c) return 0;
    if (c->pending) {
        int32_t n, r;
        HanaValue *out;
        end_direct(id, &n, &out, NULL, &r);
        HanaCommand_FreeOutputParameterValues(n, out);
    }
    finalize_statements(id, 0);
    remove_object(id);
    if (!sqlite3_get_autocommit(c->db)) sqlite3_exec(c->db, "ROLLBACK", 0, 0, 0);
    sqlite3_close_v2(c->db);
    free(c);
    return 0;
}

API int32_t HanaConnection_CloseDataReaders(int32_t id) { finalize_statements(id, 1); return 0; }

API int32_t HanaConnection_IsAlive(int32_t id, int32_t *isAlive)
{
    *isAlive = get_object(id, K_CONNECTION) != NULL;
    return 0;
}

API int32_t HanaConnection_IsCloudEditionServer(int32_t id, int32_t *isCloud) { (void)id; *isCloud = 0; return 0; }

API int32_t HanaConnection_SetMessageCallback(int32_t id, MessageCallback cb)
{
    Connection *c = get_object(id, K_CONNECTION);
    if (c) c->callback = cb;
    return 0;
}

static int end_transaction(int id, const char *sql)
{
    Connection *c = get_object(id, K_CONNECTION);
    if (!c) return closed_exception();
    if (!sqlite3_get_autocommit(c->db) && sqlite3_exec(c->db, sql, 0, 0, 0) != SQLITE_OK)
        return sqlite_exception(c);
    return 0;
}

API int32_t HanaConnection_Commit(int32_t id) { return end_transaction(id, "COMMIT"); }
API int32_t HanaConnection_Rollback(int32_t id) { return end_transaction(id, "ROLLBACK"); }

API int32_t HanaConnection_SetAutoCommit(int32_t id, int32_t on)
{
    Connection *c = get_object(id, K_CONNECTION);
    if (!c) return closed_exception();
    c->autocommit = on;
    return on ? end_transaction(id, "COMMIT") : 0;
}

/* In manual-commit mode a transaction is begun before the first statement that needs one. */
static int begin_if_needed(Connection *c)
{
    if (!c->autocommit && sqlite3_get_autocommit(c->db) && sqlite3_exec(c->db, "BEGIN", 0, 0, 0) != SQLITE_OK)
        return sqlite_exception(c);
    return 0;
}

/* ---------------------------------------------------------------- SQL front end */

static int starts_word(const char **p, const char *word)
{
    const char *s = *p;
    while (isspace((unsigned char)*s)) s++;
    size_t n = strlen(word);
    if (strncasecmp(s, word, n) != 0 || isalnum((unsigned char)s[n]) || s[n] == '_') return 0;
    *p = s + n;
    return 1;
}

/* Reads an identifier, quoted or not, into out (quotes removed, doubled quotes undone). */
static const char *read_identifier(const char *s, char *out, size_t cap)
{
    size_t n = 0;
    while (isspace((unsigned char)*s)) s++;
    if (*s == '"') {
        for (s++; *s && !(*s == '"' && s[1] != '"'); s++) {
            if (*s == '"') s++;
            if (n < cap - 1) out[n++] = *s;
        }
        if (*s == '"') s++;
    } else {
        for (; isalnum((unsigned char)*s) || *s == '_' || *s == '$' || *s == '#'; s++)
            if (n < cap - 1) out[n++] = *s;
    }
    out[n] = 0;
    return s;
}

/* Rewrites the dialect's own forms into SQLite's: ::ROWCOUNT, SELECT TOP n, typed literals
   (DATE, TIME, TIMESTAMP '...'), identity columns and qualifiers naming the current schema,
   which SQLite would read as a database name. An identity column (GENERATED BY DEFAULT or
   ALWAYS AS IDENTITY) is the table's INTEGER primary key, SQLite's row id, which SQLite numbers
   itself; AUTOINCREMENT marks it as one. */
static char *rewrite(Connection *c, const char *sql)
{
    size_t len = strlen(sql);
    char *out = malloc(len * 2 + 64), *o = out;
    char limit[32] = "";
    const char *s = sql;
    while (*s) {
        if (*s == '\'') {
            const char *e = s + 1;
            while (*e && !(*e == '\'' && e[1] != '\'')) e += (*e == '\'') ? 2 : 1;
            if (*e) e++;
            memcpy(o, s, e - s); o += e - s; s = e;
        } else if (strncasecmp(s, "::ROWCOUNT", 10) == 0) {
            o += sprintf(o, "changes()"); s += 10;
        } else if (*s == '"' || isalpha((unsigned char)*s) || *s == '_') {
            char name[256];
            const char *e = read_identifier(s, name, sizeof name);
            const char *after = e;
            if (*after == '.' && strcasecmp(name, c->schema) == 0 && !(o > out && o[-1] == '.')) {
                s = after + 1;
                continue;
            }
            if (*s != '"' && (strcasecmp(name, "DATE") == 0 || strcasecmp(name, "TIME") == 0 ||
                              strcasecmp(name, "TIMESTAMP") == 0)) {
                const char *q = e, *end, *dot;
                while (isspace((unsigned char)*q)) q++;
                if (*q == '\'' && (end = strchr(q + 1, '\'')) != NULL) {
                    /* A typed literal is its text, with the seconds' fraction as bound values are
                       stored: six digits, none when it is 0. */
                    dot = memchr(q, '.', (size_t)(end - q));
                    if (dot) {
                        char frac[7] = "000000";
                        for (int k = 0; k < 6 && isdigit((unsigned char)dot[k + 1]); k++) frac[k] = dot[k + 1];
                        memcpy(o, q, (size_t)(dot - q)); o += dot - q;
                        o += sprintf(o, strcmp(frac, "000000") ? ".%s'" : "'", frac);
                        q = end + 1;
                    }
                    s = q;
                    continue;
                }
            }
            if (*s != '"' && strcasecmp(name, "GENERATED") == 0) {
                const char *t = e, *k;
                if ((starts_word(&t, "ALWAYS") || (starts_word(&t, "BY") && starts_word(&t, "DEFAULT"))) &&
                    starts_word(&t, "AS") && starts_word(&t, "IDENTITY")) {
                    while (isspace((unsigned char)*t)) t++;
                    if (*t == '(') t = strchr(t, ')') ? strchr(t, ')') + 1 : t + strlen(t);
                    k = t;
                    if (starts_word(&k, "PRIMARY") && starts_word(&k, "KEY")) t = k;
                    while (o > out && isspace((unsigned char)o[-1])) o--;
                    int key = o - out >= 11 && strncasecmp(o - 11, "PRIMARY KEY", 11) == 0;
                    o += sprintf(o, key ? " AUTOINCREMENT" : " PRIMARY KEY AUTOINCREMENT");
                    s = t;
                    continue;
                }
            }
            if (*s != '"' && strcasecmp(name, "SELECT") == 0) {
                const char *t = e;
                if (starts_word(&t, "TOP")) {
                    while (isspace((unsigned char)*t)) t++;
                    int k = 0;
                    while (isdigit((unsigned char)*t) && k < 20) limit[k++] = *t++;
                    limit[k] = 0;
                    memcpy(o, s, e - s); o += e - s; s = t;
                    continue;
                }
            }
            memcpy(o, s, e - s); o += e - s; s = e;
        } else {
            *o++ = *s++;
        }
    }
    *o = 0;
    if (*limit) {
        while (o > out && (isspace((unsigned char)o[-1]) || o[-1] == ';')) *--o = 0;
        sprintf(o, " LIMIT %s", limit);
    }
    return out;
}

/* The statements SQLite does not know are recognised here and run by the stand-in itself. */
static int classify(Command *cmd, const char *sql)
{
    while (isspace((unsigned char)*sql)) sql++;
    const char *p = sql;
    char name[256], value[256];
    if (starts_word(&p, "SET")) {
        const char *q = p;
        if (starts_word(&q, "SCHEMA")) {
            read_identifier(q, name, sizeof name);
            cmd->arg1 = strdup(name);
            return OP_SET_SCHEMA;
        }
        if (starts_word(&q, "TRANSACTION")) return OP_NOOP;
        return OP_SQL;
    }
    p = sql;
    if (*p == '?' || starts_word(&p, "CALL")) return OP_CALL;
    p = sql;
    if (starts_word(&p, "CREATE") && (starts_word(&p, "PROCEDURE") || starts_word(&p, "FUNCTION")))
        return OP_CREATE_PROCEDURE;
    p = sql;
    if (starts_word(&p, "DROP") && starts_word(&p, "PROCEDURE")) return OP_DROP_PROCEDURE;
    p = sql;
    if (starts_word(&p, "COMMIT")) return OP_COMMIT;
    p = sql;
    if (starts_word(&p, "ROLLBACK")) return OP_ROLLBACK;
    p = sql;
    if (starts_word(&p, "LOCK") && starts_word(&p, "TABLE")) return OP_NOOP;
    p = sql;
    if (starts_word(&p, "ALTER") && starts_word(&p, "USER")) {
        p = read_identifier(p, name, sizeof name);
        if (starts_word(&p, "PASSWORD")) {
            read_identifier(p, value, sizeof value);
            cmd->arg1 = strdup(name);
            cmd->arg2 = strdup(value);
            return OP_ALTER_USER;
        }
    }
    return OP_SQL;
}

/* The connection whose statement this thread runs: SQLite's warnings and notices go to its
   message callback. SQLite takes the log hook only before it starts (Unmanaged_Init), so another
   SQLite user of the process that starts it first keeps the warnings from coming. */
static __thread Connection *t_running;

/* ---------------------------------------------------------------- commands */

/* Prepares the first statement of the text; `rest` keeps where the next one starts. */
static int prepare_statement(Connection *c, Command *cmd)
{
    const char *tail = NULL;
    if (cmd->stmt || cmd->op != OP_SQL) return 0;
    if (sqlite3_prepare_v2(c->db, cmd->sql, -1, &cmd->stmt, &tail) != SQLITE_OK) return sqlite_exception(c);
    if (!cmd->stmt) return new_exception(E_SYNTAX, "42000", "empty statement");
    cmd->rest = (int)(tail - cmd->sql);
    return 0;
}

/* Writes the distinct marker names, without their ':' or '@', TAB-separated (4095 bytes at most). */
static void write_names(sqlite3_stmt *st, char *out)
{
    size_t used = 0;
    out[0] = 0;
    for (int i = 1; st && i <= sqlite3_bind_parameter_count(st); i++) {
        const char *name = sqlite3_bind_parameter_name(st, i);
        name = name ? name + 1 : "";
        size_t n = strlen(name);
        if (used + n + 2 >= 4095) break;
        if (i > 1) out[used++] = '\t';
        memcpy(out + used, name, n);
        used += n;
        out[used] = 0;
    }
}

static void call_markers(Connection *c, Command *cmd, char *outNames);

static void free_command(Command *cmd)
{
    sqlite3_finalize(cmd->stmt);
    free(cmd->sql); free(cmd->arg1); free(cmd->arg2);
    free(cmd);
}

API int32_t HanaCommand_Prepare(int32_t *idCmd, int32_t idConn, const char *sql, int32_t parmCount,
                                const HanaParameterDM *parms, int32_t *namedParms, char *allNames,
                                char *inNames, char *outNames)
{
    (void)parmCount; (void)parms;
    Connection *c = get_object(idConn, K_CONNECTION);
    if (!c) return closed_exception();
    Command *cmd = calloc(1, sizeof *cmd);
    cmd->kind = K_COMMAND;
    cmd->conn = idConn;
    t_running = c; /* SQLite's planner warns while it prepares */
    cmd->sql = rewrite(c, sql);
    cmd->op = classify(cmd, cmd->sql);
    int ex = prepare_statement(c, cmd);
    if (ex) {
        free_command(cmd);
        return ex;
    }
    outNames[0] = 0;
    if (cmd->op == OP_CALL) call_markers(c, cmd, outNames);
    for (int i = 1; cmd->stmt && i <= sqlite3_bind_parameter_count(cmd->stmt); i++)
        if (sqlite3_bind_parameter_name(cmd->stmt, i)) cmd->named = 1;
    *namedParms = cmd->named;
    write_names(cmd->stmt, allNames);
    write_names(cmd->stmt, inNames);
    *idCmd = add_object(cmd);
    return 0;
}

API int32_t HanaCommand_Fini(int32_t id)
{
    Command *cmd = get_object(id, K_COMMAND);
    if (!cmd) return 0;
    remove_object(id);
    free_command(cmd);
    return 0;
}

API int32_t HanaCommand_Cancel(int32_t id)
{
    Command *cmd = get_object(id, K_COMMAND);
    Connection *c = cmd ? get_object(cmd->conn, K_CONNECTION) : NULL;
    if (c) {
        c->cancelled = 1;
        sqlite3_interrupt(c->db);
    }
    return 0;
}

/* 96-bit decimal to text. */
static void decimal_text(const HanaInternalDecimal *d, char *out)
{
    unsigned __int128 m = ((unsigned __int128)d->Hi << 64) | ((unsigned __int128)d->Mid << 32) | d->Lo;
    char digits[64];
    int n = 0;
    do { digits[n++] = (char)('0' + (int)(m % 10)); m /= 10; } while (m);
    while (n <= d->Scale) digits[n++] = '0';
    char *o = out;
    if (d->Sign) *o++ = '-';
    for (int i = n - 1; i >= 0; i--) {
        *o++ = digits[i];
        if (i == d->Scale && i > 0) *o++ = '.';
    }
    *o = 0;
}

static int bind_value(sqlite3_stmt *st, int index, const HanaDataItem *v)
{
    char text[96];
    const void *p = v->Value;
    if (v->IsNull) return sqlite3_bind_null(st, index);
    if (v->IsDefault) return -2;
    switch (v->HanaDataType) {
    case T_INTEGER: return sqlite3_bind_int64(st, index, *(const int32_t *)p);
    case T_BIGINT: return sqlite3_bind_int64(st, index, *(const int64_t *)p);
    case T_SMALLINT: return sqlite3_bind_int64(st, index, *(const int16_t *)p);
    case T_TINYINT: return sqlite3_bind_int64(st, index, *(const uint8_t *)p);
    case T_BOOLEAN: return sqlite3_bind_int(st, index, *(const uint8_t *)p != 0);
    case T_DOUBLE: return sqlite3_bind_double(st, index, *(const double *)p);
    case T_REAL: return sqlite3_bind_double(st, index, *(const float *)p);
    case T_DECIMAL: case T_SMALLDECIMAL:
        decimal_text(p, text);
        return sqlite3_bind_text(st, index, text, -1, SQLITE_TRANSIENT);
    case T_DATE: {
        const HanaDate *d = p;
        snprintf(text, sizeof text, "%04d-%02u-%02u", d->Year, d->Month, d->Day);
        return sqlite3_bind_text(st, index, text, -1, SQLITE_TRANSIENT);
    }
    case T_TIME: {
        const HanaTime *t = p;
        int n = snprintf(text, sizeof text, "%02u:%02u:%02u", t->Hour, t->Minute, t->Second);
        if (t->Microsecond) snprintf(text + n, sizeof text - n, ".%06u", t->Microsecond);
        return sqlite3_bind_text(st, index, text, -1, SQLITE_TRANSIENT);
    }
    case T_TIMESTAMP: case T_SECONDDATE: {
        const HanaDateTime *t = p;
        int n = snprintf(text, sizeof text, "%04d-%02u-%02u %02u:%02u:%02u", t->Year, t->Month, t->Day,
                         t->Hour, t->Minute, t->Second);
        if (t->Microsecond) snprintf(text + n, sizeof text - n, ".%06u", t->Microsecond);
        return sqlite3_bind_text(st, index, text, -1, SQLITE_TRANSIENT);
    }
    case T_BLOB: case T_VARBINARY: case T_REALVECTOR:
        return sqlite3_bind_blob(st, index, v->Length ? p : "", v->Length, SQLITE_TRANSIENT);
    default: /* the character types */
        return sqlite3_bind_text(st, index, v->Length ? p : "", v->Length, SQLITE_TRANSIENT);
    }
}

/* Binds the default of the column that marker `index` of an INSERT ... VALUES fills, as SQLite
   has no DEFAULT value to bind. */
static int bind_default(Connection *c, sqlite3_stmt *st, int index)
{
    const char *p = sqlite3_sql(st);
    char table[256], column[256] = "";
    int marker = 0, position = -1;
    if (!starts_word(&p, "INSERT") || !starts_word(&p, "INTO")) return -2;
    p = read_identifier(p, table, sizeof table);
    while (isspace((unsigned char)*p)) p++;
    const char *columns = *p == '(' ? p + 1 : NULL;
    if (columns) p = strchr(p, ')') + 1;
    if (!starts_word(&p, "VALUES")) return -2;
    while (isspace((unsigned char)*p)) p++;
    for (int j = 0; *p && *p != ')' && position < 0; j++) {
        p++;
        while (isspace((unsigned char)*p)) p++;
        if (*p == '?' || *p == ':' || *p == '@') {
            if (++marker == index) position = j;
            p++;
        }
        while (*p && *p != ',' && *p != ')') p++;
    }
    if (position < 0) return -2;
    for (int j = 0; columns && j <= position; j++) {
        columns = read_identifier(columns, column, sizeof column);
        while (isspace((unsigned char)*columns) || *columns == ',') columns++;
    }
    char *sql = sqlite3_mprintf("SELECT dflt_value FROM pragma_table_info(%Q) WHERE %s LIMIT 1 OFFSET %d",
                                table, *column ? "name = ?1" : "?1 IS NULL", *column ? 0 : position);
    sqlite3_stmt *q, *d;
    int rc = sqlite3_prepare_v2(c->db, sql, -1, &q, 0);
    sqlite3_free(sql);
    if (rc != SQLITE_OK) return rc;
    sqlite3_bind_text(q, 1, *column ? column : NULL, -1, SQLITE_TRANSIENT);
    rc = sqlite3_bind_null(st, index);
    if (sqlite3_step(q) == SQLITE_ROW && sqlite3_column_type(q, 0) != SQLITE_NULL) {
        sql = sqlite3_mprintf("SELECT %s", sqlite3_column_text(q, 0));
        if (sqlite3_prepare_v2(c->db, sql, -1, &d, 0) == SQLITE_OK && sqlite3_step(d) == SQLITE_ROW)
            rc = sqlite3_bind_value(st, index, sqlite3_column_value(d, 0));
        sqlite3_finalize(d);
        sqlite3_free(sql);
    }
    sqlite3_finalize(q);
    return rc;
}

/* Binds the markers of one statement of a command. A positional marker k takes the value whose
   ordinal is base + k; a named one the value whose ordinal is the position of its name among the
   names of the command's first statement. */
static int bind_values(Connection *c, Command *cmd, sqlite3_stmt *st, int count, const HanaValue *values, int base)
{
    int markers = sqlite3_bind_parameter_count(st);
    sqlite3_reset(st);
    sqlite3_clear_bindings(st);
    for (int k = 1; k <= markers; k++) {
        int ordinal = base + k - 1;
        const char *name = sqlite3_bind_parameter_name(st, k);
        if (name && cmd && cmd->stmt && st != cmd->stmt)
            ordinal = sqlite3_bind_parameter_index(cmd->stmt, name) - 1;
        for (int i = 0; i < count; i++) {
            if (values[i].Ordinal != ordinal || ordinal < 0) continue;
            int rc = bind_value(st, k, &values[i].Value);
            if (rc == -2) rc = bind_default(c, st, k);
            if (rc == -2) return new_exception(E_UNSUPPORTED, "HYC00", "DEFAULT cannot be bound here");
            if (rc != SQLITE_OK) return sqlite_exception(c);
            break;
        }
    }
    return 0;
}

static int progress(void *arg)
{
    Connection *c = arg;
    if (c->deadline && time(NULL) >= c->deadline) { c->timed_out = 1; return 1; }
    return 0;
}

static void log_message(void *arg, int code, const char *text)
{
    Connection *c = NULL;
    (void)arg;
    if ((code & 0xff) != SQLITE_WARNING && (code & 0xff) != SQLITE_NOTICE) return;
    pthread_mutex_lock(&g_lock);
    for (int i = 1; i <= g_count && t_running; i++)
        if (g_objects[i] == t_running) c = t_running;
    pthread_mutex_unlock(&g_lock);
    if (c && c->callback) c->callback((code & 0xff) == SQLITE_WARNING ? 1 : 0, code, text);
}

static void start_execution(Connection *c, int timeout)
{
    t_running = c;
    c->cancelled = 0;
    c->timed_out = 0;
    c->deadline = timeout > 0 ? time(NULL) + timeout : 0;
    sqlite3_progress_handler(c->db, timeout > 0 ? 1000 : 0, timeout > 0 ? progress : NULL, c);
}

static int is_dml(const char *sql)
{
    const char *p = sql;
    if (starts_word(&p, "INSERT") || starts_word(&p, "UPDATE") || starts_word(&p, "DELETE") ||
        starts_word(&p, "REPLACE") || starts_word(&p, "UPSERT"))
        return 1;
    p = sql;
    return starts_word(&p, "WITH");
}

/* Steps a statement to its end; the rows of a query are passed over. */
static int run_to_end(Connection *c, sqlite3_stmt *st)
{
    int rc;
    while ((rc = sqlite3_step(st)) == SQLITE_ROW) {}
    if (rc != SQLITE_DONE) {
        int ex = sqlite_exception(c);
        sqlite3_reset(st);
        return ex;
    }
    return 0;
}

static void add_statement(Statements *list, sqlite3_stmt *st)
{
    list->items = realloc(list->items, sizeof(sqlite3_stmt *) * (list->count + 1));
    list->items[list->count++] = st;
}

static void free_statements(Statements *list, int from)
{
    for (int i = from; i < list->count; i++) sqlite3_finalize(list->items[i]);
    free(list->items);
    list->items = NULL;
    list->count = 0;
}

/* Prepares and binds the statements of the command's text after the first. */
static int prepare_rest(Connection *c, Command *cmd, int count, const HanaValue *values, int base, Statements *list)
{
    const char *tail = cmd->sql + cmd->rest;
    while (*tail) {
        sqlite3_stmt *st = NULL;
        if (sqlite3_prepare_v2(c->db, tail, -1, &st, &tail) != SQLITE_OK) return sqlite_exception(c);
        if (!st) continue;
        add_statement(list, st);
        int ex = bind_values(c, cmd, st, count, values, base);
        if (ex) return ex;
        base += sqlite3_bind_parameter_count(st);
    }
    return 0;
}

/* An INSERT sent with more values than markers runs once for each row of values. */
static int run_rows(Connection *c, Command *cmd, int count, const HanaValue *values)
{
    int markers = sqlite3_bind_parameter_count(cmd->stmt);
    int ex = 0;
    sqlite3_exec(c->db, "SAVEPOINT hana_stub_rows", 0, 0, 0);
    for (int base = 0; !ex && base < count; base += markers) {
        ex = bind_values(c, cmd, cmd->stmt, count, values, base);
        if (!ex) ex = run_to_end(c, cmd->stmt);
    }
    sqlite3_exec(c->db, ex ? "ROLLBACK TO hana_stub_rows; RELEASE hana_stub_rows" : "RELEASE hana_stub_rows", 0, 0, 0);
    return ex;
}

/* ---------------------------------------------------------------- procedures */

/* A procedure is kept in two tables of its database: its body, and its parameters in the form
   SYS.PROCEDURE_PARAMETERS shows them. Its body is SQL statements separated by ';' that read
   the parameters as :name and set them with SELECT ... INTO name, ... FROM ...; a statement that
   returns rows gives a result set of the call. A function (CREATE FUNCTION) is only listed. */
static const char *PROCEDURE_TABLES =
    "CREATE TABLE IF NOT EXISTS main.hana_stub_procedures(schema_name, procedure_name, body,"
    " PRIMARY KEY (schema_name, procedure_name));"
    "CREATE TABLE IF NOT EXISTS main.hana_stub_procedure_parameters(schema_name, procedure_name, parameter_name,"
    " data_type_name, length, scale, position, parameter_type, is_nullable);"
    "CREATE TABLE IF NOT EXISTS main.hana_stub_functions(schema_name, function_name, body,"
    " PRIMARY KEY (schema_name, function_name));";

/* Returns the text of the next item of a list separated by `sep` at paren depth 0, outside quotes;
   *s moves past the separator. The caller frees the text. */
static char *next_item(const char **s, char sep)
{
    const char *p = *s, *start = *s;
    int depth = 0;
    for (; *p; p++) {
        if (*p == '\'' || *p == '"') {
            char q = *p;
            for (p++; *p && !(*p == q && p[1] != q); p++) if (*p == q) p++;
            if (!*p) break;
        } else if (*p == sep && depth == 0) break;
        else if (*p == '(') depth++;
        else if (*p == ')') depth--;
    }
    char *item = strndup(start, (size_t)(p - start));
    *s = *p ? p + 1 : p;
    return item;
}

static int type_of_name(const char *decl);

static int create_procedure(Connection *c, const char *sql)
{
    const char *p = sql, *body, *end;
    char name[256], pname[256], mode[8];
    sqlite3_stmt *st;
    starts_word(&p, "CREATE");
    int function = starts_word(&p, "FUNCTION");
    if (!function) starts_word(&p, "PROCEDURE");
    p = read_identifier(p, name, sizeof name);
    if (*p == '.') p = read_identifier(p + 1, name, sizeof name);
    while (isspace((unsigned char)*p)) p++;
    body = strcasestr(p, "BEGIN");
    end = body;
    for (const char *e = body; e && (e = strcasestr(e + 1, "END")) != NULL;) end = e;
    if (!body || end == body) return new_exception(E_SYNTAX, "42000", "a procedure body is BEGIN ... END");
    if (sqlite3_exec(c->db, PROCEDURE_TABLES, 0, 0, 0) != SQLITE_OK) return sqlite_exception(c);
    char *text = strndup(body + 5, (size_t)(end - body - 5));
    if (function) {
        /* A function is kept for the catalogue (SYS.FUNCTIONS); it is not called. */
        char *ins = sqlite3_mprintf("INSERT OR REPLACE INTO main.hana_stub_functions VALUES (%Q, %Q, %Q)", c->schema, name, text);
        int rc = sqlite3_exec(c->db, ins, 0, 0, 0);
        sqlite3_free(ins);
        free(text);
        return rc == SQLITE_OK ? 0 : sqlite_exception(c);
    }
    char *del = sqlite3_mprintf("DELETE FROM main.hana_stub_procedure_parameters WHERE schema_name = %Q AND procedure_name = %Q;"
                                "INSERT OR REPLACE INTO main.hana_stub_procedures VALUES (%Q, %Q, %Q)",
                                c->schema, name, c->schema, name, text);
    int rc = sqlite3_exec(c->db, del, 0, 0, 0);
    sqlite3_free(del);
    free(text);
    if (rc != SQLITE_OK) return sqlite_exception(c);
    sqlite3_prepare_v2(c->db, "INSERT INTO main.hana_stub_procedure_parameters VALUES (?1, ?2, ?3, ?4, ?5, ?6, ?7, ?8, 'TRUE')",
                       -1, &st, 0);
    if (*p == '(') {
        const char *list = p + 1;
        char *params = next_item(&list, ')');
        const char *q = params;
        for (int position = 1; *q; position++) {
            char *item = next_item(&q, ','), *type;
            const char *r = item;
            snprintf(mode, sizeof mode, "IN");
            if (starts_word(&r, "INOUT")) snprintf(mode, sizeof mode, "INOUT");
            else if (starts_word(&r, "OUT")) snprintf(mode, sizeof mode, "OUT");
            else starts_word(&r, "IN");
            r = read_identifier(r, pname, sizeof pname);
            while (isspace((unsigned char)*r)) r++;
            type = strdup(r);
            const char *paren = strchr(type, '(');
            int length = 0, scale = 0;
            if (paren) sscanf(paren, "(%d , %d", &length, &scale);
            for (char *t = type; *t; t++) {
                if (*t == '(' || isspace((unsigned char)*t)) { *t = 0; break; }
                *t = (char)toupper((unsigned char)*t);
            }
            sqlite3_bind_text(st, 1, c->schema, -1, SQLITE_TRANSIENT);
            sqlite3_bind_text(st, 2, name, -1, SQLITE_TRANSIENT);
            sqlite3_bind_text(st, 3, pname, -1, SQLITE_TRANSIENT);
            sqlite3_bind_text(st, 4, type, -1, SQLITE_TRANSIENT);
            sqlite3_bind_int(st, 5, length);
            sqlite3_bind_int(st, 6, scale);
            sqlite3_bind_int(st, 7, position);
            sqlite3_bind_text(st, 8, mode, -1, SQLITE_TRANSIENT);
            sqlite3_step(st);
            sqlite3_reset(st);
            free(type);
            free(item);
            if (!*pname) break;
        }
        free(params);
    }
    sqlite3_finalize(st);
    return 0;
}

static int drop_procedure(Connection *c, const char *sql)
{
    const char *p = sql;
    char name[256];
    starts_word(&p, "DROP");
    starts_word(&p, "PROCEDURE");
    p = read_identifier(p, name, sizeof name);
    if (*p == '.') read_identifier(p + 1, name, sizeof name);
    char *del = sqlite3_mprintf("DELETE FROM main.hana_stub_procedures WHERE schema_name = %Q AND procedure_name = %Q;"
                                "DELETE FROM main.hana_stub_procedure_parameters WHERE schema_name = %Q AND procedure_name = %Q",
                                c->schema, name, c->schema, name);
    int rc = sqlite3_exec(c->db, del, 0, 0, 0);
    sqlite3_free(del);
    return rc == SQLITE_OK && sqlite3_changes(c->db) ? 0 : new_exception(328, "HY000", "invalid name of function or procedure");
}

typedef struct { char name[256]; char mode[8]; int type; sqlite3_value *value; } Variable;

static int bind_variables(Connection *c, sqlite3_stmt *st, Variable *vars, int nvars)
{
    for (int k = 1; k <= sqlite3_bind_parameter_count(st); k++) {
        const char *name = sqlite3_bind_parameter_name(st, k);
        for (int v = 0; name && v < nvars; v++)
            if (strcasecmp(name + 1, vars[v].name) == 0 && vars[v].value &&
                sqlite3_bind_value(st, k, vars[v].value) != SQLITE_OK)
                return sqlite_exception(c);
    }
    return 0;
}

/* The value of an argument of CALL: a marker's bound value, or a literal. */
static sqlite3_value *argument_value(Connection *c, Command *cmd, const char *arg, int *marker, int count, const HanaValue *values)
{
    sqlite3_stmt *st;
    sqlite3_value *value = NULL;
    char *sql = sqlite3_mprintf("SELECT %s", arg);
    if (sqlite3_prepare_v2(c->db, sql, -1, &st, 0) == SQLITE_OK) {
        if (sqlite3_bind_parameter_count(st) == 1) bind_values(c, cmd, st, count, values, (*marker)++);
        if (sqlite3_step(st) == SQLITE_ROW) value = sqlite3_value_dup(sqlite3_column_value(st, 0));
    }
    sqlite3_finalize(st);
    sqlite3_free(sql);
    return value;
}

static HanaValue *make_value(sqlite3_value *value, int type, int ordinal);

/* Reads [? =] CALL [schema.]name(args): the procedure's name, whether a return value is asked
   for, and the argument list, which the caller frees (NULL without one). */
static char *call_arguments(const char *sql, char *name, size_t cap, int *returns)
{
    const char *p = sql;
    while (isspace((unsigned char)*p)) p++;
    *returns = *p == '?';
    if (*returns) p = strchr(p, '=') + 1;
    starts_word(&p, "CALL");
    p = read_identifier(p, name, cap);
    if (*p == '.') p = read_identifier(p + 1, name, cap);
    while (isspace((unsigned char)*p)) p++;
    if (*p != '(') return NULL;
    p++;
    return next_item(&p, ')');
}

/* The markers of a CALL's arguments, as the statement SELECT <arguments>, so that named markers
   bind by name as in other statements; outNames gets the names of the markers given for the
   procedure's OUT and INOUT parameters, in the order their values come back. */
static void call_markers(Connection *c, Command *cmd, char *outNames)
{
    char name[256], marker[256];
    int returns;
    sqlite3_stmt *st;
    size_t used = 0;
    char *arglist = call_arguments(cmd->sql, name, sizeof name, &returns);
    const char *args = arglist;
    if (!arglist) return;
    char *sql = sqlite3_mprintf("SELECT %s", arglist);
    sqlite3_prepare_v2(c->db, sql, -1, &cmd->stmt, 0);
    sqlite3_free(sql);
    sql = sqlite3_mprintf("SELECT parameter_type FROM main.hana_stub_procedure_parameters"
                          " WHERE schema_name = %Q AND procedure_name = %Q ORDER BY position", c->schema, name);
    if (sqlite3_prepare_v2(c->db, sql, -1, &st, 0) == SQLITE_OK) {
        while (*args && sqlite3_step(st) == SQLITE_ROW) {
            char *arg = next_item(&args, ','), *a = arg;
            while (isspace((unsigned char)*a)) a++;
            read_identifier(*a == ':' || *a == '@' ? a + 1 : "", marker, sizeof marker);
            if (strcmp((const char *)sqlite3_column_text(st, 0), "IN") != 0 && used + strlen(marker) + 2 < 4095)
                used += (size_t)sprintf(outNames + used, used ? "\t%s" : "%s", marker);
            free(arg);
        }
    }
    sqlite3_finalize(st);
    sqlite3_free(sql);
    free(arglist);
}

/* Runs CALL name(args): the output parameters come back in `out`, the statements that return
   rows in `results`, prepared and bound, not run. */
static int call_procedure(Connection *c, Command *cmd, int count, const HanaValue *values,
                          int32_t *outCount, HanaValue **out, Statements *results)
{
    char name[256];
    int returns, nvars = 0, ex = 0;
    Variable *vars = NULL;
    sqlite3_stmt *st;
    char *arglist = call_arguments(cmd->sql, name, sizeof name, &returns);
    const char *args = arglist;
    int marker = returns;

    char *sql = sqlite3_mprintf("SELECT p.body, a.parameter_name, a.parameter_type, a.data_type_name FROM main.hana_stub_procedures p"
                                " LEFT JOIN main.hana_stub_procedure_parameters a USING (schema_name, procedure_name)"
                                " WHERE p.schema_name = %Q AND p.procedure_name = %Q ORDER BY a.position", c->schema, name);
    char *body = NULL;
    if (sqlite3_prepare_v2(c->db, sql, -1, &st, 0) == SQLITE_OK) {
        while (sqlite3_step(st) == SQLITE_ROW) {
            if (!body) body = strdup((const char *)sqlite3_column_text(st, 0));
            if (sqlite3_column_type(st, 1) == SQLITE_NULL) continue;
            vars = realloc(vars, sizeof(Variable) * (nvars + 1));
            Variable *v = &vars[nvars++];
            snprintf(v->name, sizeof v->name, "%s", sqlite3_column_text(st, 1));
            snprintf(v->mode, sizeof v->mode, "%s", sqlite3_column_text(st, 2));
            v->type = type_of_name((const char *)sqlite3_column_text(st, 3));
            v->value = NULL;
            char *arg = args && *args ? next_item(&args, ',') : NULL;
            if (arg && strcmp(v->mode, "OUT") != 0) v->value = argument_value(c, cmd, arg, &marker, count, values);
            else if (arg && strchr(arg, '?')) marker++;
            free(arg);
        }
    }
    sqlite3_finalize(st);
    sqlite3_free(sql);
    free(arglist);
    if (!body) {
        free(vars);
        return new_exception(328, "HY000", "invalid name of function or procedure");
    }

    const char *s = body;
    while (!ex && *s) {
        char *text = next_item(&s, ';'), *into = strcasestr(text, " INTO "), *from = into ? strcasestr(into, " FROM ") : NULL;
        const char *t = text;
        char targets[1024] = "";
        if (!starts_word(&t, "SELECT")) into = NULL;
        if (into && from) {
            snprintf(targets, sizeof targets, "%.*s", (int)(from - into - 6), into + 6);
            memmove(into, from, strlen(from) + 1);
        }
        if (sqlite3_prepare_v2(c->db, text, -1, &st, 0) != SQLITE_OK) ex = sqlite_exception(c);
        else if (st && !(ex = bind_variables(c, st, vars, nvars))) {
            if (*targets) {
                if (sqlite3_step(st) == SQLITE_ROW) {
                    const char *list = targets;
                    for (int i = 0; *list; i++) {
                        char *target = next_item(&list, ','), tname[256];
                        read_identifier(target, tname, sizeof tname);
                        for (int v = 0; v < nvars; v++)
                            if (strcasecmp(tname, vars[v].name) == 0) {
                                sqlite3_value_free(vars[v].value);
                                vars[v].value = sqlite3_value_dup(sqlite3_column_value(st, i));
                            }
                        free(target);
                    }
                }
                sqlite3_finalize(st);
            } else if (sqlite3_column_count(st) > 0) {
                add_statement(results, st);
            } else {
                ex = run_to_end(c, st);
                sqlite3_finalize(st);
            }
        }
        free(text);
    }
    free(body);

    int n = returns;
    for (int v = 0; v < nvars; v++) n += strcmp(vars[v].mode, "IN") != 0;
    *outCount = 0;
    *out = NULL;
    if (!ex && n > 0) {
        *out = calloc((size_t)n, sizeof(HanaValue));
        int k = 0;
        if (returns) (*out)[k++].Value.IsNull = 1;
        for (int v = 0; v < nvars; v++) {
            if (strcmp(vars[v].mode, "IN") == 0) continue;
            HanaValue *value = make_value(vars[v].value, vars[v].type, k);
            (*out)[k++] = *value;
            /* the payload moves to a block of its own, freed by FreeOutputParameterValues */
            if (value->Value.Value) {
                (*out)[k - 1].Value.Value = malloc((size_t)value->Value.BufferLength);
                memcpy((*out)[k - 1].Value.Value, value->Value.Value, (size_t)value->Value.BufferLength);
            }
            free(value);
        }
        *outCount = n;
    }
    for (int v = 0; v < nvars; v++) sqlite3_value_free(vars[v].value);
    free(vars);
    return ex;
}

API int32_t HanaCommand_FreeOutputParameterValues(int32_t count, HanaValue *values)
{
    for (int i = 0; values && i < count; i++) free(values[i].Value.Value);
    free(values);
    return 0;
}

static void trace_statement(int idConn, const char *sql);

/* Runs a statement the stand-in handles itself. */
static int run_own(Connection *c, Command *cmd)
{
    trace_statement(cmd->conn, cmd->sql);
    switch (cmd->op) {
    case OP_SET_SCHEMA:
        snprintf(c->schema, sizeof c->schema, "%s", cmd->arg1);
        return 0;
    case OP_COMMIT:
        return end_transaction(cmd->conn, "COMMIT");
    case OP_ROLLBACK:
        return end_transaction(cmd->conn, "ROLLBACK");
    case OP_CREATE_PROCEDURE:
        return create_procedure(c, cmd->sql);
    case OP_DROP_PROCEDURE:
        return drop_procedure(c, cmd->sql);
    case OP_ALTER_USER: {
        sqlite3 *db;
        sqlite3_stmt *st;
        int changed = 0;
        if (sqlite3_open(c->users_path, &db) == SQLITE_OK &&
            sqlite3_prepare_v2(db, "UPDATE users SET password = ?2 WHERE name = ?1", -1, &st, 0) == SQLITE_OK) {
            sqlite3_busy_timeout(db, 5000);
            sqlite3_bind_text(st, 1, cmd->arg1, -1, SQLITE_TRANSIENT);
            sqlite3_bind_text(st, 2, cmd->arg2, -1, SQLITE_TRANSIENT);
            sqlite3_step(st);
            changed = sqlite3_changes(db);
            sqlite3_finalize(st);
        }
        sqlite3_close(db);
        return changed ? 0 : new_exception(332, "HY000", "invalid user name");
    }
    default:
        return 0;
    }
}

/* Prepares and binds the statements of a command, or runs a CALL, and starts the execution:
   `list` gets the statements that are still to run. */
static int start_command(Connection *c, Command *cmd, int32_t count, const HanaValue *values, int32_t timeout,
                         int32_t *outCount, HanaValue **out, Statements *list)
{
    *outCount = 0;
    *out = NULL;
    trace_statement(cmd->conn, cmd->sql);
    int ex = begin_if_needed(c);
    if (ex) return ex;
    start_execution(c, timeout);
    if (cmd->op == OP_CALL) return call_procedure(c, cmd, count, values, outCount, out, list);
    ex = prepare_statement(c, cmd);
    if (!ex) ex = bind_values(c, cmd, cmd->stmt, count, values, 0);
    if (ex) return ex;
    refresh_catalogue(c, cmd->sql);
    add_statement(list, cmd->stmt);
    return prepare_rest(c, cmd, count, values, sqlite3_bind_parameter_count(cmd->stmt), list);
}

API int32_t HanaCommand_ExecuteNonQuery(int32_t id, int32_t inCount, const HanaValue *in, int32_t *outCount,
                                        HanaValue **out, int32_t *rowCount, int32_t timeout)
{
    Command *cmd = get_object(id, K_COMMAND);
    Connection *c = cmd ? get_object(cmd->conn, K_CONNECTION) : NULL;
    Statements list = {0};
    if (!c) return -1;
    *rowCount = 0;
    if (cmd->op != OP_SQL && cmd->op != OP_CALL) return run_own(c, cmd);
    int before = sqlite3_total_changes(c->db), dml = 0, query = 0;
    int ex = start_command(c, cmd, inCount, in, timeout, outCount, out, &list);
    int markers = cmd->stmt ? sqlite3_bind_parameter_count(cmd->stmt) : 0;
    if (!ex && list.count == 1 && !cmd->named && markers > 0 && inCount > markers && inCount % markers == 0 &&
        sqlite3_column_count(cmd->stmt) == 0) {
        ex = run_rows(c, cmd, inCount, in);
        dml = 1;
    } else {
        for (int i = 0; !ex && i < list.count; i++) {
            ex = run_to_end(c, list.items[i]);
            dml |= is_dml(sqlite3_sql(list.items[i]));
            query = sqlite3_column_count(list.items[i]) > 0;
        }
    }
    if (cmd->stmt) sqlite3_reset(cmd->stmt);
    free_statements(&list, cmd->stmt && list.count && list.items[0] == cmd->stmt ? 1 : 0);
    if (ex) {
        HanaCommand_FreeOutputParameterValues(*outCount, *out);
        *outCount = 0;
        *out = NULL;
        return ex;
    }
    *rowCount = dml ? sqlite3_total_changes(c->db) - before : query ? -1 : 0;
    return 0;
}

/* ---------------------------------------------------------------- readers */

/* The HanaDbType of a declared type name. */
static int type_of_name(const char *decl)
{
    static const struct { const char *name; int type; } names[] = {
        {"TINYINT", T_TINYINT}, {"SMALLINT", T_SMALLINT}, {"INTEGER", T_INTEGER}, {"INT", T_INTEGER},
        {"BIGINT", T_BIGINT}, {"SMALLDECIMAL", T_SMALLDECIMAL}, {"DECIMAL", T_DECIMAL}, {"NUMERIC", T_DECIMAL},
        {"DEC", T_DECIMAL}, {"REAL_VECTOR", T_REALVECTOR}, {"REAL", T_REAL}, {"DOUBLE", T_DOUBLE},
        {"FLOAT", T_DOUBLE}, {"BOOLEAN", T_BOOLEAN}, {"DATE", T_DATE}, {"TIMESTAMP", T_TIMESTAMP},
        {"SECONDDATE", T_SECONDDATE}, {"TIME", T_TIME}, {"NVARCHAR", T_NVARCHAR}, {"VARCHAR", T_VARCHAR},
        {"NCHAR", T_NVARCHAR}, {"CHAR", T_VARCHAR}, {"ALPHANUM", T_ALPHANUM}, {"SHORTTEXT", T_SHORTTEXT},
        {"NCLOB", T_NCLOB}, {"CLOB", T_CLOB}, {"TEXT", T_TEXT}, {"BLOB", T_BLOB}, {"VARBINARY", T_VARBINARY},
        {"BINARY", T_VARBINARY},
    };
    char word[64];
    size_t n = 0;
    if (!decl) return 0;
    while (isspace((unsigned char)*decl)) decl++;
    for (; decl[n] && (isalnum((unsigned char)decl[n]) || decl[n] == '_') && n < sizeof word - 1; n++)
        word[n] = (char)toupper((unsigned char)decl[n]);
    word[n] = 0;
    if (strncmp(word, "ST_", 3) == 0) return T_BLOB; /* spatial values are kept as binary */
    for (size_t k = 0; k < sizeof names / sizeof names[0]; k++)
        if (strcmp(word, names[k].name) == 0) return names[k].type;
    return 0;
}

/* The HanaDbType of a result column: its declared type, or for an expression the type of its
   value. */
static int column_type(sqlite3_stmt *st, int i)
{
    int type = type_of_name(sqlite3_column_decltype(st, i));
    if (type) return type;
    switch (sqlite3_column_type(st, i)) {
    case SQLITE_INTEGER: return T_BIGINT;
    case SQLITE_FLOAT: return T_DOUBLE;
    case SQLITE_BLOB: return T_VARBINARY;
    case SQLITE_TEXT: return T_NVARCHAR;
    default: return 0;
    }
}

/* An expression column that is NULL in the first row takes the type of its first value that is
   not; the query is run once more, with the same bindings, to find it. Columns that stay NULL
   are NVARCHAR. */
static void type_null_columns(Connection *c, sqlite3_stmt *st, int *types, int ncols)
{
    sqlite3_stmt *probe = NULL;
    int unknown = 0;
    for (int i = 0; i < ncols; i++) unknown += types[i] == 0;
    if (unknown && sqlite3_stmt_readonly(st) && sqlite3_prepare_v2(c->db, sqlite3_sql(st), -1, &probe, 0) == SQLITE_OK &&
        sqlite3_transfer_bindings(st, probe) == SQLITE_OK) {
        for (int rows = 0; unknown && rows < 10000 && sqlite3_step(probe) == SQLITE_ROW; rows++)
            for (int i = 0; i < ncols; i++)
                if (!types[i] && (types[i] = column_type(probe, i)) != 0) unknown--;
        sqlite3_reset(probe);
        sqlite3_transfer_bindings(probe, st);
    }
    sqlite3_finalize(probe);
    for (int i = 0; i < ncols; i++)
        if (!types[i]) types[i] = T_NVARCHAR;
}

/* Moves the reader to its next statement that returns rows, running those that do not, and
   fetches its first row, as a server would, so that errors surface at execution. */
static int next_result(Connection *c, Reader *r, int *found)
{
    *found = 0;
    sqlite3_finalize(r->stmt);
    r->stmt = NULL;
    while (r->next < r->list.count) {
        sqlite3_stmt *st = r->list.items[r->next];
        r->list.items[r->next++] = NULL;
        if (sqlite3_column_count(st) == 0) {
            int ex = run_to_end(c, st);
            sqlite3_finalize(st);
            if (ex) return ex;
            continue;
        }
        int rc = sqlite3_step(st);
        if (rc != SQLITE_ROW && rc != SQLITE_DONE) {
            int ex = sqlite_exception(c);
            sqlite3_finalize(st);
            return ex;
        }
        r->stmt = st;
        r->pending = r->has_rows = rc == SQLITE_ROW;
        r->ncols = sqlite3_column_count(st);
        free(r->types);
        r->types = calloc((size_t)r->ncols, sizeof(int));
        for (int i = 0; i < r->ncols; i++) r->types[i] = column_type(st, i);
        type_null_columns(c, st, r->types, r->ncols);
        *found = 1;
        return 0;
    }
    return 0;
}

API int32_t HanaCommand_ExecuteReader(int32_t id, int32_t inCount, const HanaValue *in, int32_t *outCount,
                                      HanaValue **out, int32_t *idReader, int32_t *rowCount, int32_t timeout)
{
    Command *cmd = get_object(id, K_COMMAND);
    Connection *c = cmd ? get_object(cmd->conn, K_CONNECTION) : NULL;
    if (!c) return -1;
    *idReader = 0;
    *rowCount = 0;
    if (cmd->op != OP_SQL && cmd->op != OP_CALL) {
        *outCount = 0;
        *out = NULL;
        return run_own(c, cmd);
    }
    Reader *r = calloc(1, sizeof *r);
    r->kind = K_READER;
    r->conn = cmd->conn;
    int before = sqlite3_total_changes(c->db), found = 0;
    int ex = start_command(c, cmd, inCount, in, timeout, outCount, out, &r->list);
    if (r->list.count && r->list.items[0] == cmd->stmt)
        cmd->stmt = NULL; /* the reader takes the statement; the command prepares a new one */
    if (!ex) ex = next_result(c, r, &found);
    if (ex || !found) {
        free_statements(&r->list, r->next);
        free(r->types);
        free(r);
        if (ex) {
            HanaCommand_FreeOutputParameterValues(*outCount, *out);
            *outCount = 0;
            *out = NULL;
            return ex;
        }
        *rowCount = sqlite3_total_changes(c->db) - before;
        return 0;
    }
    *idReader = add_object(r);
    *rowCount = -1;
    return 0;
}

static Reader *open_reader(int id, int *ex)
{
    Reader *r = get_object(id, K_READER);
    *ex = 0;
    if (!r || !r->stmt) *ex = new_exception(E_GENERAL, "24000", "the reader is closed");
    return *ex ? NULL : r;
}

API int32_t HanaDataReader_Close(int32_t id)
{
    Reader *r = get_object(id, K_READER);
    if (!r) return 0;
    remove_object(id);
    sqlite3_finalize(r->stmt);
    free_statements(&r->list, r->next);
    free(r->types);
    free(r);
    return 0;
}

API int32_t HanaDataReader_Read(int32_t id, int32_t *result)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    if (r->pending) {
        r->pending = 0;
        *result = 1;
        return 0;
    }
    int rc = sqlite3_step(r->stmt);
    if (rc == SQLITE_ROW) { *result = 1; return 0; }
    *result = 0;
    if (rc == SQLITE_DONE) return 0;
    Connection *c = get_object(r->conn, K_CONNECTION);
    return c ? sqlite_exception(c) : closed_exception();
}

API int32_t HanaDataReader_HasRows(int32_t id, int32_t *hasRows)
{
    Reader *r = get_object(id, K_READER);
    *hasRows = r && r->has_rows;
    return 0;
}

API int32_t HanaDataReader_NextResult(int32_t id, int32_t *next)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    Connection *c = r ? get_object(r->conn, K_CONNECTION) : NULL;
    *next = 0;
    if (!r) return ex;
    if (!c) return closed_exception();
    return next_result(c, r, next);
}

API int32_t HanaDataReader_IsDBNull(int32_t id, int32_t ordinal, int32_t *isNull)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    *isNull = sqlite3_column_type(r->stmt, ordinal) == SQLITE_NULL;
    return 0;
}

API int32_t HanaDataReader_GetColumnNames(int32_t id, int32_t *count, HanaColumnName **names)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    *count = r->ncols;
    *names = calloc(r->ncols ? r->ncols : 1, sizeof(HanaColumnName));
    for (int i = 0; i < r->ncols; i++) {
        (*names)[i].Ordinal = i;
        (*names)[i].HanaDataType = r->types[i];
        (*names)[i].ColumnName = strdup(sqlite3_column_name(r->stmt, i));
    }
    return 0;
}

API int32_t HanaDataReader_FreeColumnNames(int32_t id, int32_t count, HanaColumnName *names)
{
    (void)id;
    for (int i = 0; names && i < count; i++) free(names[i].ColumnName);
    free(names);
    return 0;
}

/* Text to a 96-bit decimal; digits past 28 decimals are dropped. */
static void parse_decimal(const char *s, HanaInternalDecimal *d)
{
    unsigned __int128 m = 0;
    int scale = 0, exp = 0, point = 0;
    memset(d, 0, sizeof *d);
    while (isspace((unsigned char)*s)) s++;
    if (*s == '-' || *s == '+') d->Sign = *s++ == '-';
    for (; *s; s++) {
        if (*s == '.') { point = 1; continue; }
        if (!isdigit((unsigned char)*s)) break;
        if (m < ((unsigned __int128)1 << 92)) {
            m = m * 10 + (unsigned)(*s - '0');
            if (point) scale++;
        } else if (!point) {
            exp++;
        }
    }
    if (*s == 'e' || *s == 'E') exp += atoi(s + 1);
    scale -= exp;
    for (; scale < 0; scale++) m *= 10;
    for (; scale > 28; scale--) m /= 10;
    d->Lo = (uint32_t)m;
    d->Mid = (uint32_t)(m >> 32);
    d->Hi = (uint32_t)(m >> 64);
    d->Scale = (uint8_t)scale;
}

/* One value of the current row, in one block with its payload, freed by HanaDataReader_FreeValue. */
static HanaValue *make_value(sqlite3_value *value, int type, int ordinal)
{
    int size = value ? sqlite3_value_bytes(value) : 0;
    HanaValue *v = calloc(1, sizeof(HanaValue) + 32 + (size_t)size + 1);
    char *payload = (char *)(v + 1);
    const char *text = value ? (const char *)sqlite3_value_text(value) : NULL;
    int length = 0;
    v->Ordinal = ordinal;
    v->Value.HanaDataType = type;
    v->Value.Value = payload;
    if (!value || sqlite3_value_type(value) == SQLITE_NULL) {
        v->Value.IsNull = 1;
        v->Value.Value = NULL;
        return v;
    }
    switch (type) {
    case T_INTEGER: *(int32_t *)payload = sqlite3_value_int(value); length = 4; break;
    case T_BIGINT: *(int64_t *)payload = sqlite3_value_int64(value); length = 8; break;
    case T_SMALLINT: *(int16_t *)payload = (int16_t)sqlite3_value_int(value); length = 2; break;
    case T_TINYINT: *(uint8_t *)payload = (uint8_t)sqlite3_value_int(value); length = 1; break;
    case T_BOOLEAN:
        *(uint8_t *)payload = sqlite3_value_type(value) == SQLITE_TEXT
            ? (strcasecmp(text, "true") == 0 || atoi(text) != 0) : sqlite3_value_int(value) != 0;
        length = 1;
        break;
    case T_DOUBLE: *(double *)payload = sqlite3_value_double(value); length = 8; break;
    case T_REAL: *(float *)payload = (float)sqlite3_value_double(value); length = 4; break;
    case T_DECIMAL: case T_SMALLDECIMAL:
        parse_decimal(text, (HanaInternalDecimal *)payload);
        length = sizeof(HanaInternalDecimal);
        break;
    case T_DATE: {
        HanaDate *d = (HanaDate *)payload;
        int y = 0, mo = 0, da = 0;
        sscanf(text, "%d-%d-%d", &y, &mo, &da);
        d->Year = (int16_t)y; d->Month = (uint16_t)mo; d->Day = (uint16_t)da;
        length = sizeof *d;
        break;
    }
    case T_TIME: case T_TIMESTAMP: case T_SECONDDATE: {
        int y = 0, mo = 0, da = 0, h = 0, mi = 0, se = 0;
        char frac[16] = "";
        if (type == T_TIME)
            sscanf(text, "%d:%d:%d.%15[0-9]", &h, &mi, &se, frac);
        else
            sscanf(text, "%d-%d-%d%*[ T]%d:%d:%d.%15[0-9]", &y, &mo, &da, &h, &mi, &se, frac);
        uint32_t micro = 0;
        for (int k = 0; k < 6; k++) micro = micro * 10 + (uint32_t)(frac[k] ? frac[k] - '0' : 0);
        if (type == T_TIME) {
            HanaTime *t = (HanaTime *)payload;
            t->Hour = (uint16_t)h; t->Minute = (uint16_t)mi; t->Second = (uint16_t)se; t->Microsecond = micro;
            length = sizeof *t;
        } else {
            HanaDateTime *t = (HanaDateTime *)payload;
            t->Year = (int16_t)y; t->Month = (uint16_t)mo; t->Day = (uint16_t)da;
            t->Hour = (uint16_t)h; t->Minute = (uint16_t)mi; t->Second = (uint16_t)se; t->Microsecond = micro;
            length = sizeof *t;
        }
        break;
    }
    case T_BLOB: case T_VARBINARY: case T_REALVECTOR:
        memcpy(payload, sqlite3_value_blob(value), (size_t)size);
        length = size;
        break;
    default: /* character types are handed back as NVARCHAR, UTF-8 */
        v->Value.HanaDataType = T_NVARCHAR;
        memcpy(payload, text, (size_t)size);
        length = size;
        break;
    }
    v->Value.Length = length;
    v->Value.BufferLength = 32 + size + 1;
    return v;
}

API int32_t HanaDataReader_GetValue(int32_t id, int32_t ordinal, void **value)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    if (ordinal < 0 || ordinal >= r->ncols) return new_exception(E_GENERAL, "07009", "invalid column index");
    *value = make_value(sqlite3_column_value(r->stmt, ordinal), r->types[ordinal], ordinal);
    return 0;
}

API int32_t HanaDataReader_FreeValue(int32_t id, int32_t ordinal, void *value)
{
    (void)id; (void)ordinal;
    free(value);
    return 0;
}

/* Copies bytes [dataIndex, dataIndex + length) of a value, binary or its text as UTF-8. */
static int32_t read_slice(int32_t id, int32_t ordinal, int text, int64_t dataIndex, uint8_t *buffer,
                          int32_t bufferIndex, int32_t length, int32_t *bytesRead, int64_t *actualSize)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    const uint8_t *data = text ? sqlite3_column_text(r->stmt, ordinal) : sqlite3_column_blob(r->stmt, ordinal);
    int64_t size = sqlite3_column_bytes(r->stmt, ordinal);
    int64_t n = dataIndex < size ? size - dataIndex : 0;
    if (n > length) n = length;
    if (buffer && n > 0) memcpy(buffer + bufferIndex, data + dataIndex, (size_t)n);
    *bytesRead = buffer ? (int32_t)n : 0;
    *actualSize = size;
    return 0;
}

API int32_t HanaDataReader_ReadBytes(int32_t id, int32_t ordinal, int64_t dataIndex, uint8_t *buffer,
                                     int32_t bufferIndex, int32_t length, int32_t *bytesRead, int64_t *actualSize)
{
    return read_slice(id, ordinal, 0, dataIndex, buffer, bufferIndex, length, bytesRead, actualSize);
}

/* Lengths and indexes count the bytes of the text's UTF-8 form. */
API int32_t HanaDataReader_ReadChars(int32_t id, int32_t ordinal, int64_t dataIndex, uint8_t *buffer,
                                     int32_t bufferIndex, int32_t length, int32_t *bytesRead, int64_t *actualSize)
{
    return read_slice(id, ordinal, 1, dataIndex, buffer, bufferIndex, length, bytesRead, actualSize);
}

/* Length, precision and scale written in a declared type, as in DECIMAL(10,2). */
static void declared_size(const char *decl, int type, HanaColumnInfo *info)
{
    const char *p = decl ? strchr(decl, '(') : NULL;
    int a = 0, b = 0, n = p ? sscanf(p, "(%d , %d", &a, &b) : 0;
    switch (type) {
    case T_TINYINT: info->ColumnSize = 1; info->Precision = 3; break;
    case T_SMALLINT: info->ColumnSize = 2; info->Precision = 5; break;
    case T_INTEGER: info->ColumnSize = 4; info->Precision = 10; break;
    case T_BIGINT: info->ColumnSize = 8; info->Precision = 19; break;
    case T_REAL: info->ColumnSize = 4; info->Precision = 7; break;
    case T_DOUBLE: info->ColumnSize = 8; info->Precision = 15; break;
    case T_BOOLEAN: info->ColumnSize = 1; break;
    case T_DATE: info->ColumnSize = 10; break;
    case T_TIME: info->ColumnSize = 8; break;
    case T_TIMESTAMP: case T_SECONDDATE: info->ColumnSize = 27; break;
    case T_DECIMAL: case T_SMALLDECIMAL:
        info->Precision = n >= 1 ? a : 34;
        info->Scale = n == 2 ? b : 0;
        info->ColumnSize = info->Precision;
        break;
    case T_BLOB: case T_CLOB: case T_NCLOB: case T_TEXT: info->ColumnSize = INT32_MAX; break;
    default: info->ColumnSize = n >= 1 ? a : 5000; break;
    }
}

API int32_t HanaDataReader_GetSchema(int32_t id, int32_t *count, void **infos)
{
    int ex;
    Reader *r = open_reader(id, &ex);
    if (!r) return ex;
    Connection *c = get_object(r->conn, K_CONNECTION);
    if (!c) return closed_exception();
    HanaColumnInfo *cols = calloc(r->ncols ? r->ncols : 1, sizeof *cols);
    for (int i = 0; i < r->ncols; i++) {
        HanaColumnInfo *info = &cols[i];
        const char *table = sqlite3_column_table_name(r->stmt, i);
        const char *origin = sqlite3_column_origin_name(r->stmt, i);
        const char *decl = sqlite3_column_decltype(r->stmt, i);
        int notnull = 0, pk = 0, autoinc = 0, keys = 0;
        info->Ordinal = i;
        info->HanaDataType = r->types[i];
        info->ColumnName = strdup(sqlite3_column_name(r->stmt, i));
        info->AllowDBNull = 1;
        info->IsReadOnly = origin == NULL;
        declared_size(decl, r->types[i], info);
        if (table && origin) {
            info->BaseTableName = strdup(table);
            info->BaseColumnName = strdup(origin);
            info->BaseSchemaName = strdup(c->schema);
            sqlite3_table_column_metadata(c->db, NULL, table, origin, NULL, NULL, &notnull, &pk, &autoinc);
            char *sql = sqlite3_mprintf("SELECT count(*) FROM pragma_table_info(%Q) WHERE pk > 0", table);
            sqlite3_stmt *st;
            if (sqlite3_prepare_v2(c->db, sql, -1, &st, 0) == SQLITE_OK && sqlite3_step(st) == SQLITE_ROW)
                keys = sqlite3_column_int(st, 0);
            sqlite3_finalize(st);
            sqlite3_free(sql);
            info->AllowDBNull = !notnull && !pk;
            info->IsKey = pk;
            info->IsUnique = pk && keys == 1;
            info->IsAutoIncrement = autoinc; /* an identity column (see rewrite) */
        }
    }
    *count = r->ncols;
    *infos = cols;
    return 0;
}

API int32_t HanaDataReader_FreeSchema(int32_t id, int32_t count, void *infos)
{
    (void)id;
    HanaColumnInfo *cols = infos;
    for (int i = 0; cols && i < count; i++) {
        free(cols[i].ColumnName); free(cols[i].BaseColumnName);
        free(cols[i].BaseTableName); free(cols[i].BaseSchemaName);
    }
    free(cols);
    return 0;
}

/* ---------------------------------------------------------------- asynchronous execution */

/* A Begin call runs its statement on a thread of its own and calls back when it is done; the
   End call hands over the result, kept with the connection. One may be pending per connection. */
typedef struct {
    int idCmd, reader, count;
    int32_t timeout;
    HanaValue *values;
    void (*callback)(void);
    int ex, rowCount, outCount;
    HanaValue *out;
} Pending;

static void *run_pending(void *arg)
{
    Pending *p = arg;
    int idReader = 0;
    if (p->reader)
        p->ex = HanaCommand_ExecuteReader(p->idCmd, p->count, p->values, &p->outCount, &p->out, &idReader, &p->rowCount, p->timeout);
    else
        p->ex = HanaCommand_ExecuteNonQuery(p->idCmd, p->count, p->values, &p->outCount, &p->out, &p->rowCount, p->timeout);
    p->reader = idReader;
    p->callback();
    return NULL;
}

static int begin_direct(int32_t *idCmd, int32_t idConn, const char *sql, int32_t timeout, int32_t parmCount,
                        const HanaParameterDM *parms, void (*callback)(void), int reader)
{
    Connection *c = get_object(idConn, K_CONNECTION);
    char names[4096];
    int named = 0;
    if (!c) return closed_exception();
    if (c->pending) return new_exception(E_GENERAL, "HY010", "an asynchronous command is already pending");
    int ex = HanaCommand_Prepare(idCmd, idConn, sql, 0, NULL, &named, names, names, names);
    if (ex) return ex;
    Command *cmd = get_object(*idCmd, K_COMMAND);
    Pending *p = calloc(1, sizeof *p);
    p->idCmd = *idCmd;
    p->reader = reader;
    p->timeout = timeout;
    p->callback = callback;
    p->values = calloc((size_t)(parmCount ? parmCount : 1), sizeof(HanaValue));
    /* The parameters carry their values; a named marker takes the value of the parameter of its name. */
    for (int i = 0; i < parmCount; i++) {
        int direction = parms[i].Direction;
        if (direction != 1 && direction != 3) continue;
        HanaValue *v = &p->values[p->count++];
        v->Ordinal = parms[i].Ordinal;
        v->Value = parms[i].Value;
        for (const char *prefix = ":@$"; named && cmd->stmt && *prefix; prefix++) {
            char marker[260];
            snprintf(marker, sizeof marker, "%c%s", *prefix, parms[i].Name ? parms[i].Name : "");
            int index = sqlite3_bind_parameter_index(cmd->stmt, marker);
            if (index) { v->Ordinal = index - 1; break; }
        }
    }
    c->pending = p;
    if (pthread_create(&c->worker, NULL, run_pending, p) != 0) {
        c->pending = NULL;
        free(p->values);
        free(p);
        return new_exception(E_GENERAL, "HY000", "the command could not be started");
    }
    return 0;
}

static int end_direct(int32_t idConn, int32_t *outCount, HanaValue **out, int32_t *idReader, int32_t *rowCount)
{
    Connection *c = get_object(idConn, K_CONNECTION);
    if (!c) return closed_exception();
    Pending *p = c->pending;
    if (!p) return new_exception(E_GENERAL, "HY010", "no asynchronous command is pending");
    /* End called from the statement's own callback runs on the worker, which cannot join itself */
    if (pthread_equal(pthread_self(), c->worker)) pthread_detach(c->worker);
    else pthread_join(c->worker, NULL);
    c->pending = NULL;
    int ex = p->ex;
    *outCount = p->outCount;
    *out = p->out;
    *rowCount = p->rowCount;
    if (idReader) *idReader = p->reader;
    else if (p->reader) HanaDataReader_Close(p->reader);
    free(p->values);
    free(p);
    return ex;
}

API int32_t HanaCommand_BeginExecuteNonQueryDirect(int32_t *idCmd, int32_t idConn, const char *sql, int32_t timeout,
                                                   int32_t parmCount, const HanaParameterDM *parms, void (*callback)(void))
{
    return begin_direct(idCmd, idConn, sql, timeout, parmCount, parms, callback, 0);
}

API int32_t HanaCommand_BeginExecuteReaderDirect(int32_t *idCmd, int32_t idConn, const char *sql, int32_t timeout,
                                                 int32_t parmCount, const HanaParameterDM *parms, void (*callback)(void))
{
    return begin_direct(idCmd, idConn, sql, timeout, parmCount, parms, callback, 1);
}

API int32_t HanaCommand_EndExecuteNonQuery(int32_t idConn, int32_t *outCount, HanaValue **out, int32_t *rowCount)
{
    return end_direct(idConn, outCount, out, NULL, rowCount);
}

API int32_t HanaCommand_EndExecuteReader(int32_t idConn, int32_t *outCount, HanaValue **out, int32_t *idReader,
                                         int32_t *rowCount)
{
    return end_direct(idConn, outCount, out, idReader, rowCount);
}

/* ---------------------------------------------------------------- distributed transactions */

/* A branch of a distributed transaction is the connection's own SQLite transaction: it starts
   at XaStart and ends with XaCommit or XaRollback; SQLite has no prepared state, so XaPrepare
   only checks that the connection is there. */
API int32_t HanaConnection_DtcEnlist(int32_t id, int32_t enlist)
{
    (void)enlist;
    return get_object(id, K_CONNECTION) ? 0 : closed_exception();
}

API int32_t HanaConnection_XaSetXid(int32_t id, int32_t formatId, int32_t gtridLen, int32_t bqualLen,
                                    const uint8_t *gtrid, const uint8_t *bqual)
{
    (void)formatId; (void)gtridLen; (void)bqualLen; (void)gtrid; (void)bqual;
    return get_object(id, K_CONNECTION) ? 0 : closed_exception();
}

API int32_t HanaConnection_XaStart(int32_t id, int32_t flags)
{
    Connection *c = get_object(id, K_CONNECTION);
    (void)flags;
    return c ? begin_if_needed(c) : closed_exception();
}

API int32_t HanaConnection_XaEnd(int32_t id, int32_t flags) { (void)flags; return get_object(id, K_CONNECTION) ? 0 : closed_exception(); }
API int32_t HanaConnection_XaPrepare(int32_t id) { return get_object(id, K_CONNECTION) ? 0 : closed_exception(); }
API int32_t HanaConnection_XaCommit(int32_t id, int32_t onePhase) { (void)onePhase; return end_transaction(id, "COMMIT"); }
API int32_t HanaConnection_XaRollback(int32_t id) { return end_transaction(id, "ROLLBACK"); }

/* ---------------------------------------------------------------- trace */

static FILE *g_trace;

/* With options, tracing is on and the statements run are written to a file in the folder the
   option SQLDBC_TRACEPATH_CLIENT names (the working folder without it); a count of -1 turns it off. */
API int32_t SQLDBC_SetTraceOptions(int32_t count, const HanaConnectionProperty *options)
{
    const char *folder = count > 0 ? property(count, options, "SQLDBC_TRACEPATH_CLIENT") : NULL;
    char path[4096];
    pthread_mutex_lock(&g_lock);
    if (g_trace) fclose(g_trace);
    g_trace = NULL;
    if (count >= 0) {
        snprintf(path, sizeof path, "%s", folder ? folder : ".");
        make_dirs(path);
        snprintf(path, sizeof path, "%s/SQLDBC-%d.txt", folder ? folder : ".", (int)getpid());
        g_trace = fopen(path, "a");
    }
    pthread_mutex_unlock(&g_lock);
    return 0;
}

static void trace_statement(int idConn, const char *sql)
{
    pthread_mutex_lock(&g_lock);
    if (g_trace) {
        fprintf(g_trace, "connection %d: %s\n", idConn, sql);
        fflush(g_trace);
    }
    pthread_mutex_unlock(&g_lock);
}
