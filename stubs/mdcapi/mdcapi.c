/*
 * mdcapi.c - a stand-in for the native MDC client library (libMDCApi64.dll) and the MDC quote
 * server behind it, which cannot be had. Built as libMDCApi64.so, which MdcCSApi's
 * [DllImport("libMDCApi64.dll")] loads under mono. It exports the mdca_* entry points MdcCSApi
 * calls, with the struct layouts MdcCSApi marshals (Pack=4), and plays the server from a
 * plain-text data file named by the environment variable MDCAPI_DATA, read when a connection
 * starts. Each started connection has its own pthread, which makes every callback; requests are
 * queued and answered on that thread, and close never waits for it.
 *
 * Data file: one record a line, fields separated by commas (no commas inside a field), blank
 * lines and lines starting with '#' ignored. Dates are yyyymmdd, times HH:MM:SS or HH:MM:SS.fff.
 *   ACCOUNT,id,password,expiry            expiry yyyy/mm/dd; a later date than today logs in
 *   ROOT,exch,root,category,name,currency category: STKC STKCWTC SIDXC SSTCO SIDXO FFUTC FIDXC
 *                                         FSTKC FCURC FINTC FQEF FQSTK
 *   COMM,exch,root,code,name,category,condition,strike,expire
 *                                         condition Call, Put or -; expire a date or 0
 *   CONT,exch,code,name,now code,next code,switch date,switch time   (switch in UTC)
 *   Q,exch,code,Column=value,...          sets quotation columns; the names are those of
 *                                         QuotColumnBasic and QuotColumnDeal, the depth levels
 *                                         BidPrice1..20, BidVolume1..20, AskPrice1..20,
 *                                         AskVolume1..20, and DepthDate/DepthTime
 *   TICK,exch,code,date,time,price,volume one trade, for history requests
 *   DROP,reason                           the server drops the connection
 *   KICK,reason                           the server kicks the account out
 * Lines appended while a connection is up act at once: Q sends subscribers a Realtime quotation
 * (full state, Update = the columns whose value changed), TICK joins the history, COMM sends a
 * commodity Create, CONT a continuous change, DROP ends in Disconnected (then a new login when
 * auto_reconnect), KICK in KickedOut. DROP and KICK lines already there at connect are ignored.
 * Candlesticks are one minute each, built from the ticks, stamped with the minute they start.
 */
#include <pthread.h>
#include <stdarg.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>

/* Result, ConnectionState, QuotationState and CommodityMethod values of MdcCSApi. */
enum { R_SESSION_NOT_COMPLETE = -3, R_SESSION_NOT_EXIST = -2, R_FAIL = -1, R_SUCCESS = 0 };
enum { S_CONNECTING = 1, S_CONNECTED, S_INITIALIZING, S_DOWNLOADING, S_INIT_COMPLETE, S_RUNNING,
       S_DISCONNECTING, S_DISCONNECTED, S_ERROR_ACCOUNT, S_ERROR_COMMODITY, S_KICKED_OUT };
enum { Q_SNAPSHOT = 1, Q_REALTIME = 2 };
enum { M_CREATE = 1 };

#pragma pack(push, 4)
typedef struct { char Exch[24], Abbr[32]; int Category; char Name[64]; double DailyLimit;
                 char ExchangeAbbr[24], HolidayAbbr[24], Currency[8], TradeSessionAbbr[24], PriceScaleAbbr[24];
                 int ContractMode; char TargetExchAbbr[24], TargetCommCode[32]; } root_t;
typedef struct { char ExchangeAbbr[24], CommRootAbbr[32], Code[32], Name[64];
                 int Category, CategoryCondition; double StrikePrice; int ExpireDate; } comm_t;
typedef struct { uint32_t RootCount; root_t *Roots; uint32_t CommodityCount; comm_t *Commoditys; } comm_resp_t;
typedef struct { char ExchangeAbbr[24], CommodityCode[32], CommodityName[64], NowRefCode[32], NextRefCode[32];
                 int NextUtcDate, NextUtcTime; } cont_t;
typedef struct { uint32_t RequestId; char ExchangeAbbr[24], CommodityCode[32]; int DataType, DockMode, Realtime,
                 DockValue, Condition, StartDate, StartTime, EndDate, EndTime; int16_t TimeZone, Order; int Top; } reqarg_t;
typedef struct { int Date, Time; double Price; uint32_t Volume; } tick_t;
typedef struct { int Date, Time; double Open, High, Low, Close; uint32_t TotalVolume; } candle_t;
typedef struct { int ErrorCode; char ErrorMessage[128]; int RespDataType; uint32_t Count; void *Datas; } hist_resp_t;
typedef struct { int64_t Exist, Update; } flag_t;
typedef struct { flag_t f; int TsState, TradingDay; double UpperLimitPrice, LowerLimitPrice, SettlementPrice,
                 PreSettlementPrice, PreClosePrice; uint32_t PreOpenInterest; int TsKind; double ClosePrice,
                 ReferencePrice; int Utc; } basic_t;
typedef struct { flag_t f; int Date, Time; double LastPrice, OpenPrice; int TradeCondition; double Amount, TotalAmount,
                 HighestPrice, LowestPrice; uint32_t Volume, TotalVolume, OpenInterest, OutStandingVolume;
                 int PriceInDepth; double BidPrice, AskPrice; uint32_t BidVolume, AskVolume, OTCVolume; } deal_t;
typedef struct { double Bid, Ask; uint32_t BidVolume, AskVolume; } level_t;
typedef struct { flag_t f; int Date, Time; level_t Level[20]; } depth_t;
typedef struct { char Exchange[24], Commodity[32]; basic_t Basic; deal_t Deal; depth_t Depth; } quot_t;

typedef struct {
    void (*connection_state)(int handle, int state, const char *description);
    void (*quotation_change)(int handle, const quot_t *quotation, int state);
    void (*history_response)(int handle, const reqarg_t *argument, const hist_resp_t *response);
    void (*quotation_response)(int handle, uint32_t rid, const void *response);
    void (*commodity_response)(int handle, uint32_t rid, const comm_resp_t *response);
    void (*commodity_change)(int handle, const comm_t *commodity, int method);
    void (*continuous_change)(int handle, const cont_t *continuous);
} listener_t;
#pragma pack(pop)

/* Quotation columns by name: which part, which bit of its mask, where and what type. */
enum { T_INT, T_UINT, T_DBL, T_TIME };
typedef struct { char name[24]; int part; int64_t bit; size_t off; int type; } col_t;
static col_t g_cols[32 + 80];
static int g_ncols;
static pthread_once_t g_cols_once = PTHREAD_ONCE_INIT;

#define COL(n, p, b, field, t) { n, p, b, offsetof(quot_t, field), t }
static const col_t g_fixed_cols[] = {
    COL("TsState", 0, 0x1, Basic.TsState, T_INT), COL("TradingDay", 0, 0x2, Basic.TradingDay, T_INT),
    COL("UpperLimitPrice", 0, 0x4, Basic.UpperLimitPrice, T_DBL), COL("LowerLimitPrice", 0, 0x8, Basic.LowerLimitPrice, T_DBL),
    COL("SettlementPrice", 0, 0x10, Basic.SettlementPrice, T_DBL), COL("PreSettlementPrice", 0, 0x20, Basic.PreSettlementPrice, T_DBL),
    COL("PreClosePrice", 0, 0x40, Basic.PreClosePrice, T_DBL), COL("PreOpenInterest", 0, 0x80, Basic.PreOpenInterest, T_UINT),
    COL("TsKind", 0, 0x100, Basic.TsKind, T_INT), COL("ClosePrice", 0, 0x200, Basic.ClosePrice, T_DBL),
    COL("ReferencePrice", 0, 0x400, Basic.ReferencePrice, T_DBL), COL("Utc", 0, 0x800, Basic.Utc, T_INT),
    COL("Date", 1, 0x1, Deal.Date, T_INT), COL("Time", 1, 0x2, Deal.Time, T_TIME),
    COL("LastPrice", 1, 0x4, Deal.LastPrice, T_DBL), COL("OpenPrice", 1, 0x8, Deal.OpenPrice, T_DBL),
    COL("TradeCondition", 1, 0x10, Deal.TradeCondition, T_INT), COL("Amount", 1, 0x20, Deal.Amount, T_DBL),
    COL("TotalAmount", 1, 0x40, Deal.TotalAmount, T_DBL), COL("HighestPrice", 1, 0x80, Deal.HighestPrice, T_DBL),
    COL("LowestPrice", 1, 0x100, Deal.LowestPrice, T_DBL), COL("Volume", 1, 0x200, Deal.Volume, T_UINT),
    COL("TotalVolume", 1, 0x400, Deal.TotalVolume, T_UINT), COL("OpenInterest", 1, 0x800, Deal.OpenInterest, T_UINT),
    COL("OutStandingVolume", 1, 0x1000, Deal.OutStandingVolume, T_UINT), COL("PriceInDepth", 1, 0x2000, Deal.PriceInDepth, T_INT),
    COL("BidPrice", 1, 0x4000, Deal.BidPrice, T_DBL), COL("AskPrice", 1, 0x8000, Deal.AskPrice, T_DBL),
    COL("BidVolume", 1, 0x10000, Deal.BidVolume, T_UINT), COL("AskVolume", 1, 0x20000, Deal.AskVolume, T_UINT),
    COL("OTCVolume", 1, 0x40000, Deal.OTCVolume, T_UINT),
    COL("DepthDate", 2, 0x1, Depth.Date, T_INT), COL("DepthTime", 2, 0x2, Depth.Time, T_TIME),
};

/* Level n (1-20) uses bit 2n for bid price and volume and bit 2n+1 for ask price and volume. */
static void build_cols(void)
{
    memcpy(g_cols, g_fixed_cols, sizeof g_fixed_cols);
    g_ncols = sizeof g_fixed_cols / sizeof g_fixed_cols[0];
    for (int i = 0; i < 20; ++i) {
        size_t lv = offsetof(quot_t, Depth.Level) + i * sizeof(level_t);
        col_t c[4] = {
            { "", 2, 1LL << (2 * i + 2), lv + offsetof(level_t, Bid), T_DBL },
            { "", 2, 1LL << (2 * i + 2), lv + offsetof(level_t, BidVolume), T_UINT },
            { "", 2, 1LL << (2 * i + 3), lv + offsetof(level_t, Ask), T_DBL },
            { "", 2, 1LL << (2 * i + 3), lv + offsetof(level_t, AskVolume), T_UINT } };
        snprintf(c[0].name, sizeof c[0].name, "BidPrice%d", i + 1);
        snprintf(c[1].name, sizeof c[1].name, "BidVolume%d", i + 1);
        snprintf(c[2].name, sizeof c[2].name, "AskPrice%d", i + 1);
        snprintf(c[3].name, sizeof c[3].name, "AskVolume%d", i + 1);
        memcpy(&g_cols[g_ncols], c, sizeof c);
        g_ncols += 4;
    }
}

static const char *g_categories[] = { "STKC", "STKCWTC", "SIDXC", "SSTCO", "SIDXO", "FFUTC", "FIDXC",
                                      "FSTKC", "FCURC", "FINTC", "FQEF", "FQSTK" };

typedef struct { char id[64], password[64], expiry[32]; } account_t;
typedef struct { char exch[24], code[32]; tick_t t; } tick_rec_t;
typedef struct { char exch[24], code[32]; int types; } sub_t;
enum { J_SNAP, J_COMM, J_HIST };
typedef struct job { struct job *next; int kind; uint32_t rid; char exch[24], root[32], code[32];
                     int has_exch, has_root, has_code; reqarg_t arg; } job_t;

typedef struct conn {
    struct conn *next;
    int handle;
    const listener_t *ls;
    int auto_reconnect, keep_subscribe;
    int started, closing, running;
    char domain[256], id[64], password[64], path[1024];
    FILE *fp;
    account_t *accounts; int naccounts;
    root_t *roots; int nroots;
    comm_t *comms; int ncomms;
    cont_t *conts; int nconts;
    quot_t *quots; int nquots;
    tick_rec_t *ticks; int nticks;
    char expire[32];
    sub_t *subs; int nsubs;
    job_t *jobs;
} conn_t;

/* One lock guards every connection's fields; no callback is made while it is held. */
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static conn_t *g_conns;
static int g_next_handle = 1;
static __thread char g_errmsg[256];

/* Appends one zeroed element to a growing array and gives its address. */
#define PUSH(arr, n) (arr = realloc(arr, sizeof(*(arr)) * ((n) + 1)), memset(&(arr)[n], 0, sizeof(*(arr))), &(arr)[(n)++])

static int fail(int res, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(g_errmsg, sizeof g_errmsg, fmt, ap);
    va_end(ap);
    return res;
}

static void cpy(char *dst, size_t size, const char *src)
{
    snprintf(dst, size, "%s", src ? src : "");
}

static void pause_ms(int ms)
{
    usleep(ms * 1000);
}

/* Splits a line at commas in place, trimming blanks; gives the field count. */
static int split(char *line, char **fields, int max)
{
    int n = 0;
    char *p = line;
    while (n < max) {
        while (*p == ' ' || *p == '\t') ++p;
        fields[n++] = p;
        char *end = strchr(p, ',');
        char *stop = end ? end : p + strlen(p);
        while (stop > p && (stop[-1] == ' ' || stop[-1] == '\t' || stop[-1] == '\r' || stop[-1] == '\n')) --stop;
        if (!end) {
            *stop = 0;
            break;
        }
        *stop = 0;
        p = end + 1;
    }
    return n;
}

/* HH:MM:SS[.fff] to hhmmssfff; a plain number is taken as hhmmssfff already. */
static int parse_time(const char *s)
{
    int h = 0, m = 0, sec = 0, ms = 0;
    if (!strchr(s, ':'))
        return atoi(s);
    sscanf(s, "%d:%d:%d.%d", &h, &m, &sec, &ms);
    return h * 10000000 + m * 100000 + sec * 1000 + ms;
}

static int parse_category(const char *s)
{
    for (int i = 0; i < (int)(sizeof g_categories / sizeof g_categories[0]); ++i)
        if (strcmp(s, g_categories[i]) == 0) return i + 1;
    return 0;
}

static conn_t *find_conn(int handle)
{
    for (conn_t *c = g_conns; c; c = c->next)
        if (c->handle == handle && !c->closing) return c;
    return NULL;
}

static quot_t *find_quot(conn_t *c, const char *exch, const char *code)
{
    for (int i = 0; i < c->nquots; ++i)
        if (strcmp(c->quots[i].Exchange, exch) == 0 && strcmp(c->quots[i].Commodity, code) == 0) return &c->quots[i];
    return NULL;
}

static int subscribed(conn_t *c, const char *exch, const char *code)
{
    for (int i = 0; i < c->nsubs; ++i)
        if (strcmp(c->subs[i].exch, exch) == 0 && strcmp(c->subs[i].code, code) == 0) return 1;
    return 0;
}

static void add_job(conn_t *c, job_t *job)
{
    job_t **tail = &c->jobs;
    while (*tail) tail = &(*tail)->next;
    *tail = job;
}

static void queue_snapshot(conn_t *c, const char *exch, const char *code)
{
    job_t *job = calloc(1, sizeof *job);
    job->kind = J_SNAP;
    cpy(job->exch, sizeof job->exch, exch);
    cpy(job->code, sizeof job->code, code);
    add_job(c, job);
}

static void free_data(conn_t *c)
{
    if (c->fp) fclose(c->fp);
    c->fp = NULL;
    free(c->accounts); free(c->roots); free(c->comms); free(c->conts); free(c->quots); free(c->ticks);
    c->accounts = NULL; c->roots = NULL; c->comms = NULL; c->conts = NULL; c->quots = NULL; c->ticks = NULL;
    c->naccounts = c->nroots = c->ncomms = c->nconts = c->nquots = c->nticks = 0;
}

static void emit_state(conn_t *c, int state, const char *description)
{
    if (c->ls->connection_state) c->ls->connection_state(c->handle, state, description);
}

enum { L_DONE, L_DROP, L_KICK };

/*
 * Applies one data-file line. live is set for lines appended while connected: those make
 * callbacks, and DROP/KICK give L_DROP/L_KICK with the reason.
 */
static int apply_line(conn_t *c, char *line, int live, char *reason, size_t reason_size)
{
    char *f[200];
    int n = split(line, f, 200);
    int result = L_DONE;
    int send_quot = 0, send_comm = 0, send_cont = 0;
    quot_t quot;
    comm_t comm;
    cont_t cont;

    if (n == 0 || f[0][0] == 0 || f[0][0] == '#')
        return L_DONE;
    pthread_mutex_lock(&g_lock);
    if (strcmp(f[0], "ACCOUNT") == 0 && n >= 4) {
        account_t *a = PUSH(c->accounts, c->naccounts);
        cpy(a->id, sizeof a->id, f[1]);
        cpy(a->password, sizeof a->password, f[2]);
        cpy(a->expiry, sizeof a->expiry, f[3]);
    } else if (strcmp(f[0], "ROOT") == 0 && n >= 6) {
        root_t *r = PUSH(c->roots, c->nroots);
        cpy(r->Exch, sizeof r->Exch, f[1]);
        cpy(r->ExchangeAbbr, sizeof r->ExchangeAbbr, f[1]);
        cpy(r->Abbr, sizeof r->Abbr, f[2]);
        r->Category = parse_category(f[3]);
        cpy(r->Name, sizeof r->Name, f[4]);
        cpy(r->Currency, sizeof r->Currency, f[5]);
    } else if (strcmp(f[0], "COMM") == 0 && n >= 9) {
        comm_t *m = PUSH(c->comms, c->ncomms);
        cpy(m->ExchangeAbbr, sizeof m->ExchangeAbbr, f[1]);
        cpy(m->CommRootAbbr, sizeof m->CommRootAbbr, f[2]);
        cpy(m->Code, sizeof m->Code, f[3]);
        cpy(m->Name, sizeof m->Name, f[4]);
        m->Category = parse_category(f[5]);
        m->CategoryCondition = strcmp(f[6], "Call") == 0 ? 1 : strcmp(f[6], "Put") == 0 ? 2 : 0;
        m->StrikePrice = atof(f[7]);
        m->ExpireDate = atoi(f[8]);
        comm = *m;
        send_comm = live;
    } else if (strcmp(f[0], "CONT") == 0 && n >= 8) {
        cont_t *t = NULL;
        for (int i = 0; i < c->nconts && !t; ++i)
            if (strcmp(c->conts[i].ExchangeAbbr, f[1]) == 0 && strcmp(c->conts[i].CommodityCode, f[2]) == 0) t = &c->conts[i];
        if (!t) t = PUSH(c->conts, c->nconts);
        cpy(t->ExchangeAbbr, sizeof t->ExchangeAbbr, f[1]);
        cpy(t->CommodityCode, sizeof t->CommodityCode, f[2]);
        cpy(t->CommodityName, sizeof t->CommodityName, f[3]);
        cpy(t->NowRefCode, sizeof t->NowRefCode, f[4]);
        cpy(t->NextRefCode, sizeof t->NextRefCode, f[5]);
        t->NextUtcDate = atoi(f[6]);
        t->NextUtcTime = parse_time(f[7]);
        cont = *t;
        send_cont = live;
    } else if (strcmp(f[0], "Q") == 0 && n >= 3) {
        quot_t *q = find_quot(c, f[1], f[2]);
        if (!q) {
            q = PUSH(c->quots, c->nquots);
            cpy(q->Exchange, sizeof q->Exchange, f[1]);
            cpy(q->Commodity, sizeof q->Commodity, f[2]);
        }
        flag_t *flags[3] = { &q->Basic.f, &q->Deal.f, &q->Depth.f };
        int64_t update[3] = { 0, 0, 0 };
        for (int i = 3; i < n; ++i) {
            char *eq = strchr(f[i], '=');
            if (!eq) continue;
            *eq = 0;
            for (int k = 0; k < g_ncols; ++k) {
                const col_t *col = &g_cols[k];
                if (strcmp(col->name, f[i]) != 0) continue;
                char *p = (char *)q + col->off;
                char before[8];
                size_t size = col->type == T_DBL ? sizeof(double) : sizeof(int);
                memcpy(before, p, size);
                if (col->type == T_DBL) *(double *)p = atof(eq + 1);
                else if (col->type == T_UINT) *(uint32_t *)p = (uint32_t)strtoul(eq + 1, NULL, 10);
                else if (col->type == T_TIME) *(int *)p = parse_time(eq + 1);
                else *(int *)p = atoi(eq + 1);
                if (memcmp(before, p, size) != 0 || !(flags[col->part]->Exist & col->bit))
                    update[col->part] |= col->bit;
                flags[col->part]->Exist |= col->bit;
            }
        }
        if (live && (update[0] | update[1] | update[2]) && subscribed(c, q->Exchange, q->Commodity)) {
            quot = *q;
            quot.Basic.f.Update = update[0];
            quot.Deal.f.Update = update[1];
            quot.Depth.f.Update = update[2];
            send_quot = 1;
        }
    } else if (strcmp(f[0], "TICK") == 0 && n >= 7) {
        tick_rec_t *t = PUSH(c->ticks, c->nticks);
        cpy(t->exch, sizeof t->exch, f[1]);
        cpy(t->code, sizeof t->code, f[2]);
        t->t.Date = atoi(f[3]);
        t->t.Time = parse_time(f[4]);
        t->t.Price = atof(f[5]);
        t->t.Volume = (uint32_t)strtoul(f[6], NULL, 10);
    } else if (live && (strcmp(f[0], "DROP") == 0 || strcmp(f[0], "KICK") == 0)) {
        result = f[0][0] == 'D' ? L_DROP : L_KICK;
        cpy(reason, reason_size, n >= 2 && f[1][0] ? f[1] : (result == L_DROP ? "connection dropped by server" : "kicked out by server"));
    }
    pthread_mutex_unlock(&g_lock);

    if (send_quot && c->ls->quotation_change) c->ls->quotation_change(c->handle, &quot, Q_REALTIME);
    if (send_comm && c->ls->commodity_change) c->ls->commodity_change(c->handle, &comm, M_CREATE);
    if (send_cont && c->ls->continuous_change) c->ls->continuous_change(c->handle, &cont);
    return result;
}

/* Reads the whole data file and leaves it open at its end for tailing. */
static int load_data(conn_t *c, char *reason, size_t reason_size)
{
    char line[8192];

    pthread_mutex_lock(&g_lock);
    free_data(c);
    pthread_mutex_unlock(&g_lock);
    if (!c->path[0]) {
        snprintf(reason, reason_size, "no server data: MDCAPI_DATA is not set");
        return 0;
    }
    c->fp = fopen(c->path, "r");
    if (!c->fp) {
        snprintf(reason, reason_size, "no server data: cannot read %s (%s)", c->path, strerror(errno));
        return 0;
    }
    while (fgets(line, sizeof line, c->fp))
        apply_line(c, line, 0, NULL, 0);
    clearerr(c->fp);
    return 1;
}

/* Reads one line appended to the data file; a line still missing its newline waits. */
static int tail_line(conn_t *c, int *got, char *reason, size_t reason_size)
{
    char line[8192];
    long pos = ftell(c->fp);

    *got = 0;
    if (!fgets(line, sizeof line, c->fp)) {
        clearerr(c->fp);
        return L_DONE;
    }
    if (line[strlen(line) - 1] != '\n') {
        fseek(c->fp, pos, SEEK_SET);
        return L_DONE;
    }
    *got = 1;
    return apply_line(c, line, 1, reason, reason_size);
}

static int match(int has, const char *want, const char *value)
{
    return !has || strcmp(want, value) == 0;
}

static void do_commodity(conn_t *c, job_t *job)
{
    comm_resp_t resp = { 0, NULL, 0, NULL };

    pthread_mutex_lock(&g_lock);
    resp.Roots = calloc(c->nroots + 1, sizeof(root_t));
    resp.Commoditys = calloc(c->ncomms + 1, sizeof(comm_t));
    for (int i = 0; i < c->nroots; ++i)
        if (match(job->has_exch, job->exch, c->roots[i].ExchangeAbbr) && match(job->has_root, job->root, c->roots[i].Abbr))
            resp.Roots[resp.RootCount++] = c->roots[i];
    for (int i = 0; i < c->ncomms; ++i)
        if (match(job->has_exch, job->exch, c->comms[i].ExchangeAbbr) && match(job->has_root, job->root, c->comms[i].CommRootAbbr)
            && match(job->has_code, job->code, c->comms[i].Code))
            resp.Commoditys[resp.CommodityCount++] = c->comms[i];
    pthread_mutex_unlock(&g_lock);
    if (c->ls->commodity_response) c->ls->commodity_response(c->handle, job->rid, &resp);
    free(resp.Roots);
    free(resp.Commoditys);
}

static int64_t when(int date, int time)
{
    return (int64_t)date * 1000000000LL + time;
}

static void do_history(conn_t *c, job_t *job)
{
    const reqarg_t *a = &job->arg;
    hist_resp_t resp;
    tick_t *ticks;
    candle_t *candles;
    int n = 0, count;
    int64_t from = when(a->StartDate, a->StartTime), to = when(a->EndDate, a->EndTime);

    pthread_mutex_lock(&g_lock);
    ticks = calloc(c->nticks + 1, sizeof(tick_t));
    for (int i = 0; i < c->nticks; ++i) {
        tick_rec_t *t = &c->ticks[i];
        int64_t w = when(t->t.Date, t->t.Time);
        if (strcmp(t->exch, a->ExchangeAbbr) == 0 && strcmp(t->code, a->CommodityCode) == 0 && w >= from && w <= to) {
            /* insertion keeps time order, and file order among equal times */
            int k = n++;
            while (k > 0 && when(ticks[k - 1].Date, ticks[k - 1].Time) > w) {
                ticks[k] = ticks[k - 1];
                --k;
            }
            ticks[k] = t->t;
        }
    }
    pthread_mutex_unlock(&g_lock);

    memset(&resp, 0, sizeof resp);
    if (a->DataType == 3) {
        candles = calloc(n + 1, sizeof(candle_t));
        count = 0;
        for (int i = 0; i < n; ++i) {
            int minute = ticks[i].Time / 100000 * 100000;
            candle_t *k = count ? &candles[count - 1] : NULL;
            if (!k || k->Date != ticks[i].Date || k->Time != minute) {
                k = &candles[count++];
                k->Date = ticks[i].Date;
                k->Time = minute;
                k->Open = k->High = k->Low = ticks[i].Price;
            }
            if (ticks[i].Price > k->High) k->High = ticks[i].Price;
            if (ticks[i].Price < k->Low) k->Low = ticks[i].Price;
            k->Close = ticks[i].Price;
            k->TotalVolume += ticks[i].Volume;
        }
        free(ticks);
        resp.RespDataType = 3;
        resp.Datas = candles;
    } else {
        count = n;
        resp.RespDataType = 1;
        resp.Datas = ticks;
    }
    if (a->Order == 1) {
        size_t size = resp.RespDataType == 3 ? sizeof(candle_t) : sizeof(tick_t);
        char tmp[sizeof(candle_t)], *d = resp.Datas;
        for (int i = 0, j = count - 1; i < j; ++i, --j) {
            memcpy(tmp, d + i * size, size);
            memcpy(d + i * size, d + j * size, size);
            memcpy(d + j * size, tmp, size);
        }
    }
    if (a->Top > 0 && count > a->Top) count = a->Top;
    resp.Count = count;
    if (c->ls->history_response) c->ls->history_response(c->handle, a, &resp);
    free(resp.Datas);
}

static void do_snapshot(conn_t *c, job_t *job)
{
    quot_t quot;
    int send;

    pthread_mutex_lock(&g_lock);
    quot_t *q = find_quot(c, job->exch, job->code);
    memset(&quot, 0, sizeof quot);
    if (q) quot = *q;
    cpy(quot.Exchange, sizeof quot.Exchange, job->exch);
    cpy(quot.Commodity, sizeof quot.Commodity, job->code);
    quot.Basic.f.Update = quot.Basic.f.Exist;
    quot.Deal.f.Update = quot.Deal.f.Exist;
    quot.Depth.f.Update = quot.Depth.f.Exist;
    send = subscribed(c, job->exch, job->code);
    pthread_mutex_unlock(&g_lock);
    if (send && c->ls->quotation_change) c->ls->quotation_change(c->handle, &quot, Q_SNAPSHOT);
}

static int is_closing(conn_t *c)
{
    pthread_mutex_lock(&g_lock);
    int closing = c->closing;
    pthread_mutex_unlock(&g_lock);
    return closing;
}

enum { U_RUNNING, U_FAILED, U_CLOSED, U_DROPPED, U_KICKED };

/* Logs in through the connection states up to Running, or stops at the failing one. */
static int session_up(conn_t *c, int resubscribe)
{
    char text[1400];
    int found = 0;

    snprintf(text, sizeof text, "connecting to %s", c->domain);
    emit_state(c, S_CONNECTING, text);
    if (!load_data(c, text, sizeof text)) {
        emit_state(c, S_DISCONNECTED, text);
        return U_FAILED;
    }
    if (is_closing(c)) return U_CLOSED;
    emit_state(c, S_CONNECTED, "connected");

    pthread_mutex_lock(&g_lock);
    time_t now = time(NULL);
    struct tm tm;
    char today[16];
    localtime_r(&now, &tm);
    strftime(today, sizeof today, "%Y/%m/%d", &tm);
    snprintf(text, sizeof text, "wrong id or password");
    for (int i = 0; i < c->naccounts && !found; ++i) {
        account_t *a = &c->accounts[i];
        if (strcmp(a->id, c->id) == 0 && strcmp(a->password, c->password) == 0) {
            if (strcmp(a->expiry, today) < 0) {
                snprintf(text, sizeof text, "account expired on %s", a->expiry);
            } else {
                found = 1;
                cpy(c->expire, sizeof c->expire, a->expiry);
            }
        }
    }
    pthread_mutex_unlock(&g_lock);
    if (!found) {
        emit_state(c, S_ERROR_ACCOUNT, text);
        return U_FAILED;
    }

    static const int steps[] = { S_INITIALIZING, S_DOWNLOADING, S_INIT_COMPLETE };
    static const char *texts[] = { "initializing", "downloading commodities", "initialization complete" };
    for (int i = 0; i < 3; ++i) {
        if (is_closing(c)) return U_CLOSED;
        emit_state(c, steps[i], texts[i]);
    }

    pthread_mutex_lock(&g_lock);
    c->running = 1;
    if (resubscribe && c->keep_subscribe)
        for (int i = 0; i < c->nsubs; ++i) queue_snapshot(c, c->subs[i].exch, c->subs[i].code);
    else
        c->nsubs = 0;
    pthread_mutex_unlock(&g_lock);
    emit_state(c, S_RUNNING, "running");
    return U_RUNNING;
}

/* Answers queued requests and follows the data file until close, a drop or a kick. */
static int serve(conn_t *c, char *reason, size_t reason_size)
{
    for (;;) {
        pthread_mutex_lock(&g_lock);
        if (c->closing) {
            pthread_mutex_unlock(&g_lock);
            return U_CLOSED;
        }
        job_t *job = c->jobs;
        if (job) c->jobs = job->next;
        pthread_mutex_unlock(&g_lock);

        if (job) {
            if (job->kind == J_SNAP) do_snapshot(c, job);
            else if (job->kind == J_COMM) do_commodity(c, job);
            else do_history(c, job);
            free(job);
            continue;
        }
        int got;
        int res = tail_line(c, &got, reason, reason_size);
        if (res == L_DROP) return U_DROPPED;
        if (res == L_KICK) return U_KICKED;
        if (!got) pause_ms(20);
    }
}

static void stop_running(conn_t *c)
{
    pthread_mutex_lock(&g_lock);
    c->running = 0;
    while (c->jobs) {
        job_t *job = c->jobs;
        c->jobs = job->next;
        free(job);
    }
    pthread_mutex_unlock(&g_lock);
}

static void *connection_thread(void *arg)
{
    conn_t *c = arg;
    char reason[256];
    int resubscribe = 0;

    while (!is_closing(c)) {
        int res = session_up(c, resubscribe);
        if (res == U_RUNNING) res = serve(c, reason, sizeof reason);
        stop_running(c);
        if (res == U_CLOSED) break;
        if (res == U_DROPPED) {
            emit_state(c, S_DISCONNECTED, reason);
            if (c->auto_reconnect) {
                pause_ms(200);
                resubscribe = 1;
                continue;
            }
        } else if (res == U_KICKED) {
            emit_state(c, S_KICKED_OUT, reason);
        }
        while (!is_closing(c)) pause_ms(20);
    }

    emit_state(c, S_DISCONNECTING, "disconnecting");
    emit_state(c, S_DISCONNECTED, "disconnected");
    pthread_mutex_lock(&g_lock);
    for (conn_t **p = &g_conns; *p; p = &(*p)->next)
        if (*p == c) {
            *p = c->next;
            break;
        }
    free_data(c);
    free(c->subs);
    pthread_mutex_unlock(&g_lock);
    free(c);
    return NULL;
}

static int start_thread(conn_t *c)
{
    pthread_t thread;
    pthread_attr_t attr;
    pthread_attr_init(&attr);
    pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
    int err = pthread_create(&thread, &attr, connection_thread, c);
    pthread_attr_destroy(&attr);
    c->started = err == 0;
    return err;
}

/* ---- exported entry points ---- */

int mdca_initial(void)
{
    pthread_once(&g_cols_once, build_cols);
    return 1;
}

const char *mdca_get_last_errmsg(int handle)
{
    (void)handle;
    return g_errmsg;
}

void mdca_free(void *point)
{
    free(point);
}

int mdca_connection_create(const listener_t *listener, int auto_reconnect, int keep_subscribe)
{
    conn_t *c = calloc(1, sizeof *c);
    pthread_once(&g_cols_once, build_cols);
    c->ls = listener;
    c->auto_reconnect = auto_reconnect;
    c->keep_subscribe = keep_subscribe;
    pthread_mutex_lock(&g_lock);
    c->handle = g_next_handle++;
    c->next = g_conns;
    g_conns = c;
    pthread_mutex_unlock(&g_lock);
    return c->handle;
}

int mdca_connection_start2(int handle, const char *domain, const char *id, const char *password, const char *subsys)
{
    (void)subsys;
    int res = R_SUCCESS;
    pthread_mutex_lock(&g_lock);
    conn_t *c = find_conn(handle);
    if (!c) res = fail(R_SESSION_NOT_EXIST, "connection %d does not exist", handle);
    else if (c->started) res = fail(R_FAIL, "connection %d is already started", handle);
    else {
        const char *path = getenv("MDCAPI_DATA");
        cpy(c->domain, sizeof c->domain, domain);
        cpy(c->id, sizeof c->id, id);
        cpy(c->password, sizeof c->password, password);
        cpy(c->path, sizeof c->path, path);
        if (start_thread(c) != 0) res = fail(R_FAIL, "cannot start the connection thread");
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

/* Only marks the connection; its thread reports Disconnecting and Disconnected and frees it. */
int mdca_connection_close(int handle)
{
    int res = R_SUCCESS;
    pthread_mutex_lock(&g_lock);
    conn_t *c = find_conn(handle);
    if (!c) res = fail(R_SESSION_NOT_EXIST, "connection %d does not exist", handle);
    else {
        c->closing = 1;
        if (!c->started && start_thread(c) != 0) res = fail(R_FAIL, "cannot start the connection thread");
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

/* Finds a running connection with g_lock held, or sets the error. */
static conn_t *running_conn(int handle, int *res)
{
    conn_t *c = find_conn(handle);
    *res = R_SUCCESS;
    if (!c) *res = fail(R_SESSION_NOT_EXIST, "connection %d does not exist", handle);
    else if (!c->running) *res = fail(R_SESSION_NOT_COMPLETE, "connection %d is not running", handle);
    return *res == R_SUCCESS ? c : NULL;
}

int mdca_quotation_subscribe(int handle, const char *exchange, const char *commodity_list, int type_flag)
{
    int res;
    char list[4096], *save = NULL;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        cpy(list, sizeof list, commodity_list);
        for (char *code = strtok_r(list, ",", &save); code; code = strtok_r(NULL, ",", &save)) {
            sub_t *s = NULL;
            for (int i = 0; i < c->nsubs && !s; ++i)
                if (strcmp(c->subs[i].exch, exchange) == 0 && strcmp(c->subs[i].code, code) == 0) s = &c->subs[i];
            if (!s) {
                s = PUSH(c->subs, c->nsubs);
                cpy(s->exch, sizeof s->exch, exchange);
                cpy(s->code, sizeof s->code, code);
            }
            s->types |= type_flag;
            queue_snapshot(c, exchange, code);
        }
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

/* A code stays subscribed while any of its quotation types (Deal, Depth) is. */
int mdca_quotation_unsubscribe(int handle, const char *exchange, const char *commodity_list, int type_flag)
{
    int res;
    char list[4096], *save = NULL;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        cpy(list, sizeof list, commodity_list);
        for (char *code = strtok_r(list, ",", &save); code; code = strtok_r(NULL, ",", &save))
            for (int i = 0; i < c->nsubs; ++i)
                if (strcmp(c->subs[i].exch, exchange) == 0 && strcmp(c->subs[i].code, code) == 0
                    && (c->subs[i].types &= ~type_flag) == 0) {
                    c->subs[i] = c->subs[--c->nsubs];
                    break;
                }
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

int mdca_commodity_request(int handle, uint32_t rid, const char *exchange, const char *commodity_root, const char *commodity)
{
    int res;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        job_t *job = calloc(1, sizeof *job);
        job->kind = J_COMM;
        job->rid = rid;
        job->has_exch = exchange != NULL;
        job->has_root = commodity_root != NULL;
        job->has_code = commodity != NULL;
        cpy(job->exch, sizeof job->exch, exchange);
        cpy(job->root, sizeof job->root, commodity_root);
        cpy(job->code, sizeof job->code, commodity);
        add_job(c, job);
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

int mdca_history_request(int handle, const reqarg_t *argument)
{
    int res;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        job_t *job = calloc(1, sizeof *job);
        job->kind = J_HIST;
        job->arg = *argument;
        add_job(c, job);
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

/* "key: value" lines, allocated for the caller to release with mdca_free. */
int mdca_get_account_info(int handle, char **out_info, uint32_t *out_length)
{
    int res;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        char text[256];
        int len = snprintf(text, sizeof text, "Account: %s\nExpire: %s\n", c->id, c->expire);
        *out_info = malloc(len + 1);
        memcpy(*out_info, text, len + 1);
        *out_length = len;
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}

int mdca_get_continuous(int handle, cont_t **out_continuous_array, uint32_t *out_length)
{
    int res;
    pthread_mutex_lock(&g_lock);
    conn_t *c = running_conn(handle, &res);
    if (c) {
        *out_continuous_array = calloc(c->nconts + 1, sizeof(cont_t));
        memcpy(*out_continuous_array, c->conts, c->nconts * sizeof(cont_t));
        *out_length = c->nconts;
    }
    pthread_mutex_unlock(&g_lock);
    return res;
}
