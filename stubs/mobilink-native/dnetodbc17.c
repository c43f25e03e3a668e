/*
 * Stand-in for dnetodbc17, the synchronization server's native ODBC bridge that the .NET script
 * plug-in (Sap.MobiLink) calls. The server is not on these machines; this bridge hands the
 * SQL to unixODBC, so a script runs on whatever ODBC connection the host opened (the tests and
 * the example use Debian's SQLite ODBC driver).
 *
 * A statement handle of the plug-in is a Stmt of this file around an ODBC statement. The values
 * of the current row and of the parameters live in blocks of cells (a result row and a parameter
 * row) that the Get and Set calls read and write: numbers and text as UTF-8 text, wide text as
 * UTF-16, binary as bytes; the driver converts them to and from the columns' types.
 */
#include <sql.h>
#include <sqlext.h>
#include <sqlucode.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define API __attribute__((visibility("default")))

/* A value: UTF-8 text, UTF-16 text (wide), bytes, or an ODBC date, time or timestamp struct
   (ctype); null when is_null. */
typedef struct {
    int is_null, wide, binary;
    SQLSMALLINT ctype;
    char *data;
    SQLLEN length;
    SQLSMALLINT type; /* the SQL type of the column or parameter */
    SQLULEN size;
    SQLSMALLINT scale;
} Cell;

typedef struct {
    int count;
    Cell cells[];
} Row;

typedef struct {
    SQLHSTMT h;
    Row *result, *params;
} Stmt;

static Row *new_row(int count)
{
    Row *row = calloc(1, sizeof(Row) + sizeof(Cell) * (size_t)(count > 0 ? count : 1));
    row->count = count;
    return row;
}

static Cell *cell(void *row, int number)
{
    Row *r = row;
    return r && number >= 1 && number <= r->count ? &r->cells[number - 1] : NULL;
}

static void clear(Cell *c)
{
    free(c->data);
    c->data = NULL;
    c->length = 0;
    c->is_null = 1;
}

static void free_row(Row *row)
{
    for (int i = 0; row && i < row->count; i++) clear(&row->cells[i]);
    free(row);
}

static int is_wide(SQLSMALLINT type) { return type == SQL_WCHAR || type == SQL_WVARCHAR || type == SQL_WLONGVARCHAR; }
static int is_binary(SQLSMALLINT type) { return type == SQL_BINARY || type == SQL_VARBINARY || type == SQL_LONGVARBINARY; }
static int is_long(SQLSMALLINT type) { return type == SQL_LONGVARCHAR || type == SQL_WLONGVARCHAR || type == SQL_LONGVARBINARY; }

/* ---------------------------------------------------------------- handles and transactions */

API SQLSMALLINT DNetSQLAllocHandle(SQLSMALLINT type, void *in, void **out)
{
    SQLHANDLE h = SQL_NULL_HANDLE;
    SQLRETURN rc = SQLAllocHandle(type, in, &h);
    if (!SQL_SUCCEEDED(rc) || type != SQL_HANDLE_STMT) {
        *out = h;
        return rc;
    }
    Stmt *s = calloc(1, sizeof *s);
    s->h = h;
    *out = s;
    return rc;
}

API SQLSMALLINT DNetSQLFreeHandle(SQLSMALLINT type, void *handle, void **resultRow)
{
    if (type != SQL_HANDLE_STMT) return SQLFreeHandle(type, handle);
    Stmt *s = handle;
    if (!s) return SQL_INVALID_HANDLE;
    SQLRETURN rc = SQLFreeHandle(SQL_HANDLE_STMT, s->h);
    free_row(s->result);
    free_row(s->params);
    free(s);
    if (resultRow) *resultRow = NULL;
    return rc;
}

API SQLSMALLINT DNetSQLEndTran(SQLSMALLINT type, void *handle, SQLSMALLINT completion)
{
    return SQLEndTran(type, handle, completion);
}

API SQLSMALLINT DNetSQLGetDiagRec(SQLSMALLINT type, void *handle, SQLSMALLINT record, char *state, int32_t *native,
                                  char *message, SQLSMALLINT capacity, SQLSMALLINT *length)
{
    SQLINTEGER code = 0;
    if (type == SQL_HANDLE_STMT) handle = handle ? ((Stmt *)handle)->h : NULL;
    SQLRETURN rc = SQLGetDiagRec(type, handle, record, (SQLCHAR *)state, &code, (SQLCHAR *)message, capacity, length);
    *native = code;
    return rc;
}

/* ---------------------------------------------------------------- execution */

/* The SQL text as UTF-8, which the caller frees. The SQLite driver's own conversion of wide SQL
   text cuts it short when it holds characters of three UTF-8 bytes, so the bridge converts it and
   hands the driver UTF-8 through the narrow calls. */
static SQLCHAR *utf8_of(const SQLWCHAR *text)
{
    size_t n = 0;
    while (text[n]) n++;
    unsigned char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t u = text[i];
        if (u >= 0xD800 && u < 0xDC00 && text[i + 1] >= 0xDC00 && text[i + 1] < 0xE000)
            u = 0x10000 + ((u - 0xD800) << 10) + (uint32_t)(text[++i] - 0xDC00);
        if (u < 0x80) {
            *o++ = (unsigned char)u;
        } else if (u < 0x800) {
            *o++ = (unsigned char)(0xC0 | u >> 6);
        } else if (u < 0x10000) {
            *o++ = (unsigned char)(0xE0 | u >> 12);
            *o++ = (unsigned char)(0x80 | (u >> 6 & 0x3F));
        } else {
            *o++ = (unsigned char)(0xF0 | u >> 18);
            *o++ = (unsigned char)(0x80 | (u >> 12 & 0x3F));
            *o++ = (unsigned char)(0x80 | (u >> 6 & 0x3F));
        }
        if (u >= 0x80) *o++ = (unsigned char)(0x80 | (u & 0x3F));
    }
    *o = 0;
    return out;
}

/* The plug-in gives the whole text's length; the text ends in a null. */
API SQLSMALLINT DNetSQLExecDirect(void *hstmt, SQLWCHAR *text, int32_t length)
{
    Stmt *s = hstmt;
    SQLCHAR *sql = utf8_of(text);
    (void)length;
    SQLFreeStmt(s->h, SQL_CLOSE);
    SQLRETURN rc = SQLExecDirect(s->h, sql, SQL_NTS);
    free(sql);
    return rc;
}

API SQLSMALLINT DNetSQLPrepare(void *hstmt, SQLWCHAR *text)
{
    Stmt *s = hstmt;
    SQLCHAR *sql = utf8_of(text);
    SQLFreeStmt(s->h, SQL_CLOSE);
    SQLRETURN rc = SQLPrepare(s->h, sql, SQL_NTS);
    free(sql);
    return rc;
}

API SQLSMALLINT DNetSQLNumParams(void *hstmt, int32_t *count, void **paramRow)
{
    Stmt *s = hstmt;
    SQLSMALLINT n = 0;
    SQLRETURN rc = SQLNumParams(s->h, &n);
    free_row(s->params);
    s->params = new_row(n);
    for (int i = 0; i < n; i++) s->params->cells[i].is_null = 1;
    *count = n;
    *paramRow = s->params;
    return rc;
}

/* The parameter's type, size and scale; the value is bound when the statement runs. */
API SQLSMALLINT DNetSQLBindParameter(void *hstmt, SQLSMALLINT number, SQLSMALLINT type, uint32_t size, SQLSMALLINT scale,
                                     void *paramRow)
{
    (void)hstmt;
    Cell *c = cell(paramRow, number);
    if (!c) return SQL_ERROR;
    c->type = type;
    c->size = size;
    c->scale = scale;
    return SQL_SUCCESS;
}

API SQLSMALLINT DNetSQLExecute(void *hstmt)
{
    Stmt *s = hstmt;
    SQLFreeStmt(s->h, SQL_CLOSE);
    for (int i = 0; s->params && i < s->params->count; i++) {
        Cell *c = &s->params->cells[i];
        SQLSMALLINT ctype = c->binary ? SQL_C_BINARY : c->wide ? SQL_C_WCHAR : SQL_C_CHAR;
        SQLSMALLINT sqltype = c->type;
        /* types the driver does not know travel as text */
        if (sqltype == SQL_GUID || sqltype == -155 || sqltype == SQL_INTERVAL_HOUR_TO_SECOND || sqltype == 0)
            sqltype = c->wide ? SQL_WVARCHAR : c->binary ? SQL_VARBINARY : SQL_VARCHAR;
        if (c->is_null) c->length = SQL_NULL_DATA;
        SQLRETURN rc = SQLBindParameter(s->h, (SQLUSMALLINT)(i + 1), SQL_PARAM_INPUT, ctype, sqltype,
                                        c->size ? c->size : (c->length > 0 ? (SQLULEN)c->length : 1), c->scale, c->data, c->is_null ? 0 : c->length,
                                        &c->length);
        if (!SQL_SUCCEEDED(rc)) return rc;
    }
    SQLRETURN rc = SQLExecute(s->h);
    for (int i = 0; s->params && i < s->params->count; i++)
        if (s->params->cells[i].is_null) s->params->cells[i].length = 0;
    return rc;
}

API SQLSMALLINT DNetSQLRowCount(void *hstmt, int32_t *count)
{
    SQLLEN n = 0;
    SQLRETURN rc = SQLRowCount(((Stmt *)hstmt)->h, &n);
    *count = (int32_t)n;
    return rc;
}

API SQLSMALLINT DNetSQLNumResultCols(void *hstmt, int32_t *columns, void **resultRow)
{
    Stmt *s = hstmt;
    SQLSMALLINT n = 0;
    SQLRETURN rc = SQLNumResultCols(s->h, &n);
    free_row(s->result);
    s->result = n > 0 ? new_row(n) : NULL;
    *columns = n;
    *resultRow = s->result;
    return rc;
}

API SQLSMALLINT DNetSQLDescribeCol(void *hstmt, SQLSMALLINT column, SQLWCHAR *name, SQLSMALLINT capacity, SQLSMALLINT *nameLength,
                                   SQLSMALLINT *type, uint32_t *size, SQLSMALLINT *scale, SQLSMALLINT *nullable, void *resultRow)
{
    SQLULEN columnSize = 0;
    SQLRETURN rc = SQLDescribeColW(((Stmt *)hstmt)->h, column, name, capacity, nameLength, type, &columnSize, scale, nullable);
    *size = (uint32_t)columnSize;
    Cell *c = cell(resultRow, column);
    if (c) c->type = *type;
    return rc;
}

/* Reads a column into its cell; the long types are read on request, with DNetGetLong*. */
static SQLRETURN read_cell(SQLHSTMT h, int column, Cell *c)
{
    SQLSMALLINT ctype = is_binary(c->type) ? SQL_C_BINARY : is_wide(c->type) ? SQL_C_WCHAR : SQL_C_CHAR;
    SQLLEN indicator = 0;
    char probe[8];
    clear(c);
    c->binary = ctype == SQL_C_BINARY;
    c->wide = ctype == SQL_C_WCHAR;
    c->ctype = c->type == SQL_TYPE_DATE || c->type == SQL_DATE ? SQL_C_TYPE_DATE
             : c->type == SQL_TYPE_TIME || c->type == SQL_TIME ? SQL_C_TYPE_TIME
             : c->type == SQL_TYPE_TIMESTAMP || c->type == SQL_TIMESTAMP ? SQL_C_TYPE_TIMESTAMP : ctype;
    if (c->ctype != ctype) {
        c->data = calloc(1, sizeof(SQL_TIMESTAMP_STRUCT));
        SQLRETURN rc = SQLGetData(h, (SQLUSMALLINT)column, c->ctype, c->data, sizeof(SQL_TIMESTAMP_STRUCT), &indicator);
        c->is_null = !SQL_SUCCEEDED(rc) || indicator == SQL_NULL_DATA;
        return rc == SQL_NO_DATA ? SQL_SUCCESS : rc;
    }
    SQLRETURN rc = SQLGetData(h, (SQLUSMALLINT)column, ctype, probe, 0, &indicator);
    if (rc == SQL_NO_DATA) return SQL_SUCCESS;
    if (!SQL_SUCCEEDED(rc)) return rc;
    if (indicator == SQL_NULL_DATA) return SQL_SUCCESS;
    if (indicator == SQL_NO_TOTAL) indicator = 1 << 20;
    SQLLEN capacity = indicator + 4;
    c->data = calloc(1, (size_t)capacity);
    rc = SQLGetData(h, (SQLUSMALLINT)column, ctype, c->data, capacity, &indicator);
    if (rc == SQL_NO_DATA) rc = SQL_SUCCESS;
    if (!SQL_SUCCEEDED(rc)) return rc;
    c->is_null = indicator == SQL_NULL_DATA;
    c->length = indicator < capacity ? indicator : capacity;
    return SQL_SUCCESS;
}

API SQLSMALLINT DNetSQLFetch(void *hstmt)
{
    Stmt *s = hstmt;
    SQLRETURN rc = SQLFetch(s->h);
    if (!SQL_SUCCEEDED(rc)) return rc;
    for (int i = 0; s->result && i < s->result->count; i++) {
        Cell *c = &s->result->cells[i];
        if (is_long(c->type)) continue;
        SQLRETURN get = read_cell(s->h, i + 1, c);
        if (!SQL_SUCCEEDED(get)) return get;
    }
    return rc;
}

/* ---------------------------------------------------------------- reading values */

API int32_t DNetIsNull(void *row, SQLSMALLINT number)
{
    Cell *c = cell(row, number);
    return !c || c->is_null;
}

/* size counts characters (UTF-16 units, as the caller's buffer does); the text is UTF-8, so the
   bytes of up to that many characters are copied. */
API void DNetGetString(void *row, SQLSMALLINT number, char *value, int32_t size)
{
    Cell *c = cell(row, number);
    SQLLEN n = 0, total = c && !c->is_null ? c->length : 0;
    for (int32_t units = 0; n < total; ) {
        unsigned char lead = (unsigned char)c->data[n];
        int bytes = lead < 0x80 ? 1 : lead < 0xE0 ? 2 : lead < 0xF0 ? 3 : 4;
        units += bytes == 4 ? 2 : 1;
        if (units > size || n + bytes > total) break;
        n += bytes;
    }
    if (n > 0) memcpy(value, c->data, (size_t)n);
    value[n] = 0;
}

API void DNetGetWString(void *row, SQLSMALLINT number, SQLWCHAR *value, int32_t size)
{
    Cell *c = cell(row, number);
    SQLLEN n = c && !c->is_null ? c->length / (SQLLEN)sizeof(SQLWCHAR) : 0;
    if (n > size) n = size;
    if (n > 0) memcpy(value, c->data, (size_t)n * sizeof(SQLWCHAR));
    value[n] = 0;
}

API void DNetGetInterval(void *row, SQLSMALLINT number, char *value, int32_t size)
{
    DNetGetString(row, number, value, size);
}

static const char *text_of(void *row, SQLSMALLINT number)
{
    Cell *c = cell(row, number);
    return c && !c->is_null && c->data && c->ctype == SQL_C_CHAR ? c->data : "";
}

/* The date and time of a cell that holds an ODBC struct, as a timestamp; 0 for a text cell. */
static int struct_of(void *row, SQLSMALLINT number, SQL_TIMESTAMP_STRUCT *t)
{
    Cell *c = cell(row, number);
    memset(t, 0, sizeof *t);
    if (!c || c->is_null || !c->data) return 0;
    if (c->ctype == SQL_C_TYPE_TIMESTAMP) *t = *(SQL_TIMESTAMP_STRUCT *)c->data;
    else if (c->ctype == SQL_C_TYPE_DATE) {
        SQL_DATE_STRUCT *d = (SQL_DATE_STRUCT *)c->data;
        t->year = d->year; t->month = d->month; t->day = d->day;
    } else if (c->ctype == SQL_C_TYPE_TIME) {
        SQL_TIME_STRUCT *d = (SQL_TIME_STRUCT *)c->data;
        t->hour = d->hour; t->minute = d->minute; t->second = d->second;
    } else return 0;
    return 1;
}

API void DNetGetDate(void *row, SQLSMALLINT number, int16_t *year, uint16_t *month, uint16_t *day)
{
    int y = 0, m = 0, d = 0;
    SQL_TIMESTAMP_STRUCT t;
    if (struct_of(row, number, &t)) y = t.year, m = t.month, d = t.day;
    else sscanf(text_of(row, number), "%d-%d-%d", &y, &m, &d);
    *year = (int16_t)y; *month = (uint16_t)m; *day = (uint16_t)d;
}

API void DNetGetTime(void *row, SQLSMALLINT number, uint16_t *hour, uint16_t *minute, uint16_t *second)
{
    int h = 0, m = 0, s = 0;
    SQL_TIMESTAMP_STRUCT ts;
    const char *t = text_of(row, number);
    if (strchr(t, ' ')) t = strchr(t, ' ') + 1;
    if (struct_of(row, number, &ts)) h = ts.hour, m = ts.minute, s = ts.second;
    else sscanf(t, "%d:%d:%d", &h, &m, &s);
    *hour = (uint16_t)h; *minute = (uint16_t)m; *second = (uint16_t)s;
}

/* "YYYY-MM-DD HH:MM:SS[.fffffffff][+hh:mm]": the fraction in nanoseconds, the offset signed. */
static void parse_timestamp(const char *t, int *v, int *tz_hour, int *tz_minute)
{
    char frac[16] = "", sign = 0;
    int n = 0;
    memset(v, 0, sizeof(int) * 7);
    *tz_hour = *tz_minute = 0;
    sscanf(t, "%d-%d-%d%*[ T]%d:%d:%d%n", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5], &n);
    t += n;
    if (*t == '.') sscanf(t + 1, "%15[0-9]%n", frac, &n), t += n + 1;
    for (int k = 0; k < 9; k++) v[6] = v[6] * 10 + (frac[k] >= '0' && frac[k] <= '9' ? frac[k] - '0' : 0);
    while (*t == ' ') t++;
    if (sscanf(t, "%c%d:%d", &sign, tz_hour, tz_minute) == 3 && sign == '-') {
        *tz_hour = -*tz_hour;
        *tz_minute = -*tz_minute;
    }
}

API void DNetGetTimeStamp(void *row, SQLSMALLINT number, int16_t *year, uint16_t *month, uint16_t *day, uint16_t *hour,
                          uint16_t *minute, uint16_t *second, uint32_t *fraction)
{
    int v[7], tzh, tzm;
    SQL_TIMESTAMP_STRUCT t;
    parse_timestamp(text_of(row, number), v, &tzh, &tzm);
    if (struct_of(row, number, &t)) {
        v[0] = t.year; v[1] = t.month; v[2] = t.day; v[3] = t.hour; v[4] = t.minute; v[5] = t.second; v[6] = (int)t.fraction;
    }
    *year = (int16_t)v[0]; *month = (uint16_t)v[1]; *day = (uint16_t)v[2];
    *hour = (uint16_t)v[3]; *minute = (uint16_t)v[4]; *second = (uint16_t)v[5]; *fraction = (uint32_t)v[6];
}

API void DNetGetTimeStampWithTimeZone(void *row, SQLSMALLINT number, int16_t *year, uint16_t *month, uint16_t *day,
                                      uint16_t *hour, uint16_t *minute, uint16_t *second, uint32_t *fraction,
                                      int16_t *tz_hour, int16_t *tz_minute)
{
    int v[7], tzh, tzm;
    parse_timestamp(text_of(row, number), v, &tzh, &tzm);
    *year = (int16_t)v[0]; *month = (uint16_t)v[1]; *day = (uint16_t)v[2];
    *hour = (uint16_t)v[3]; *minute = (uint16_t)v[4]; *second = (uint16_t)v[5]; *fraction = (uint32_t)v[6];
    *tz_hour = (int16_t)tzh; *tz_minute = (int16_t)tzm;
}

API void DNetGetBinary(void *row, SQLSMALLINT number, uint8_t *value, int32_t size, int32_t *realLength)
{
    Cell *c = cell(row, number);
    SQLLEN n = c && !c->is_null ? c->length : 0;
    if (n > size) n = size;
    if (n > 0) memcpy(value, c->data, (size_t)n);
    *realLength = (int32_t)n;
}

/* A long value read from the statement, in a block the caller frees; 100 when it is NULL. */
static SQLSMALLINT get_long(void *hstmt, SQLSMALLINT column, SQLSMALLINT ctype, void **buffer, int32_t *size, int32_t *outOfMem)
{
    Cell c = {0};
    c.type = ctype == SQL_C_BINARY ? SQL_LONGVARBINARY : ctype == SQL_C_WCHAR ? SQL_WLONGVARCHAR : SQL_LONGVARCHAR;
    *outOfMem = 0;
    *buffer = NULL;
    *size = 0;
    SQLRETURN rc = read_cell(((Stmt *)hstmt)->h, column, &c);
    if (!SQL_SUCCEEDED(rc)) return rc;
    if (c.is_null) return SQL_NO_DATA;
    *buffer = c.data ? c.data : calloc(1, 4);
    *size = (int32_t)c.length;
    return SQL_SUCCESS;
}

API SQLSMALLINT DNetGetLongString(void *hstmt, SQLSMALLINT column, char **buffer, int32_t *size, int32_t *outOfMem)
{
    return get_long(hstmt, column, SQL_C_CHAR, (void **)buffer, size, outOfMem);
}

API SQLSMALLINT DNetGetLongWString(void *hstmt, SQLSMALLINT column, SQLWCHAR **buffer, int32_t *size, int32_t *outOfMem)
{
    return get_long(hstmt, column, SQL_C_WCHAR, (void **)buffer, size, outOfMem);
}

API SQLSMALLINT DNetGetLongBinary(void *hstmt, SQLSMALLINT column, void **buffer, int32_t *size, int32_t *outOfMem)
{
    return get_long(hstmt, column, SQL_C_BINARY, buffer, size, outOfMem);
}

API void DNetGetBinaryValue(uint8_t *value, void **buffer, int32_t size)
{
    if (*buffer && size > 0) memcpy(value, *buffer, (size_t)size);
    free(*buffer);
    *buffer = NULL;
}

API void DNetDeleteParam(void *row, SQLSMALLINT number, SQLSMALLINT type)
{
    (void)type;
    Cell *c = cell(row, number);
    if (c) clear(c);
}

/* ---------------------------------------------------------------- setting parameters */

static void set(void *row, SQLSMALLINT number, const void *data, SQLLEN length, int wide, int binary)
{
    Cell *c = cell(row, number);
    if (!c) return;
    clear(c);
    c->wide = wide;
    c->binary = binary;
    c->ctype = binary ? SQL_C_BINARY : wide ? SQL_C_WCHAR : SQL_C_CHAR;
    if (!data) return;
    c->data = malloc((size_t)length + sizeof(SQLWCHAR));
    memcpy(c->data, data, (size_t)length);
    memset(c->data + length, 0, sizeof(SQLWCHAR));
    c->length = length;
    c->is_null = 0;
}

/* The size given is a count of characters; the text is zero-terminated, so its length is measured. */
API void DNetSetString(void *row, SQLSMALLINT number, const char *value, int32_t size)
{
    (void)size;
    set(row, number, value, value ? (SQLLEN)strlen(value) : 0, 0, 0);
}

API void DNetSetWString(void *row, SQLSMALLINT number, const SQLWCHAR *value, int32_t size)
{
    set(row, number, value, (SQLLEN)size * (SQLLEN)sizeof(SQLWCHAR), 1, 0);
}

API void DNetSetInterval(void *row, SQLSMALLINT number, const char *value, int32_t size)
{
    DNetSetString(row, number, value, size);
}

API void DNetSetBinary(void *row, SQLSMALLINT number, const uint8_t *value, int32_t size)
{
    set(row, number, value, size, 0, 1);
}

static void set_text(void *row, SQLSMALLINT number, int isNull, const char *text)
{
    set(row, number, isNull ? NULL : text, (SQLLEN)strlen(text), 0, 0);
}

API void DNetSetDate(void *row, SQLSMALLINT number, int16_t year, uint16_t month, uint16_t day, int32_t isNull)
{
    char text[32];
    snprintf(text, sizeof text, "%04d-%02u-%02u", year, month, day);
    set_text(row, number, isNull, text);
}

API void DNetSetTime(void *row, SQLSMALLINT number, uint16_t hour, uint16_t minute, uint16_t second, int32_t isNull)
{
    char text[32];
    snprintf(text, sizeof text, "%02u:%02u:%02u", hour, minute, second);
    set_text(row, number, isNull, text);
}

API void DNetSetTimeStamp(void *row, SQLSMALLINT number, int16_t year, uint16_t month, uint16_t day, uint16_t hour,
                          uint16_t minute, uint16_t second, uint32_t fraction, int32_t isNull)
{
    char text[48];
    snprintf(text, sizeof text, "%04d-%02u-%02u %02u:%02u:%02u.%09u", year, month, day, hour, minute, second, fraction);
    set_text(row, number, isNull, text);
}

/* The offset arrives as unsigned 16-bit numbers; read back as signed they give its sign. */
API void DNetSetTimeStampWithTimeZone(void *row, SQLSMALLINT number, int16_t year, uint16_t month, uint16_t day,
                                      uint16_t hour, uint16_t minute, uint16_t second, uint32_t fraction,
                                      uint16_t tz_hour, uint16_t tz_minute, int32_t isNull)
{
    char text[64];
    int h = (int16_t)tz_hour, m = (int16_t)tz_minute;
    snprintf(text, sizeof text, "%04d-%02u-%02u %02u:%02u:%02u.%09u %c%02d:%02d", year, month, day, hour, minute, second,
             fraction, h < 0 || m < 0 ? '-' : '+', abs(h), abs(m));
    set_text(row, number, isNull, text);
}
