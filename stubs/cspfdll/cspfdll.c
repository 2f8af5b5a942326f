/*
 * Stand-in for the native SPF driver library (cspfdll.dll) together with the inverter on its bus.
 * Neither can be had here. It holds only the entry points that JalleRel.IO.Spf calls and
 * simulates one inverter described by the text device file named by the environment variable
 * SPF_DEVICE, read again each time a link is opened. Every write goes back into that file, as the
 * real inverter keeps its EEPROM. Lines of the file (# starts a comment line):
 *   bus N                       the inverter's bus address
 *   controller N                the following lines belong to this SpfController
 *   password TEXT               the controller's login password (none: any login takes)
 *   memory PAGE ADDR HEX...     bytes of a memory page (SpfMemoryPage value) from ADDR on
 *   table INDEX[/SUB] HEX...    a table entry, optionally with its sub-index
 * Numbers take a 0x prefix for hex. A link is addressed with two bytes, bus address and
 * controller; bus address 255 reaches any inverter. A login without a password (NULL) logs the
 * controller out.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { OK = 0, COM_PORT_UNAVAILABLE = 2, COM_PORT_NOT_ONLINE = 3, INVALID_COMMAND = 5, TOO_MANY_DATA_BYTES = 6,
       NO_ANSWER = 7, INVALID_PARAMETER = 8, ADDRESS_NOT_ACCESSIBLE = 30, INVALID_REQUEST = 32, INVALID_LOGIN = 35,
       LOGIN_REQUIRED = 40 };

#define MAX_DATA 251
#define MAX_LINE 4096
#define MAX_ITEMS 64

typedef struct { int page, addr, len, line; unsigned char *bytes; } Region;
typedef struct { int index, sub, len, line; unsigned char bytes[MAX_DATA]; } Table;
typedef struct {
    int number, has_password, logged_in, nregions, ntables;
    char password[64];
    Region regions[MAX_ITEMS];
    Table tables[MAX_ITEMS];
} Controller;

typedef struct {
    char path[1024];
    char **lines;
    int nlines, bus, ncontrollers, port_open, online, auto_online, adr_bus, adr_controller;
    Controller controllers[32];
} Spf;

typedef struct { unsigned char cmd, len, data[MAX_DATA]; } SpfMsg;
typedef struct { unsigned char len, data[MAX_DATA]; } SpfData;
typedef struct { int baud, port, timeout; } SettingsCom;
typedef struct { char host[41]; unsigned port; int timeout; } SettingsTcp;

static int parse_hex(const char *s, unsigned char *out, int max)
{
    int n = 0, half = -1;
    for (; *s && n < max; s++) {
        if (isspace((unsigned char)*s))
            continue;
        if (!isxdigit((unsigned char)*s))
            break;
        int v = isdigit((unsigned char)*s) ? *s - '0' : (tolower((unsigned char)*s) - 'a' + 10);
        if (half < 0)
            half = v;
        else {
            out[n++] = (unsigned char)(half << 4 | v);
            half = -1;
        }
    }
    return n;
}

static void free_device(Spf *spf)
{
    for (int c = 0; c < spf->ncontrollers; c++)
        for (int r = 0; r < spf->controllers[c].nregions; r++)
            free(spf->controllers[c].regions[r].bytes);
    for (int i = 0; i < spf->nlines; i++)
        free(spf->lines[i]);
    free(spf->lines);
    spf->lines = NULL;
    spf->nlines = spf->ncontrollers = 0;
    spf->bus = -1;
}

static void load_device(Spf *spf)
{
    free_device(spf);
    const char *path = getenv("SPF_DEVICE");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f)
        return;
    snprintf(spf->path, sizeof spf->path, "%s", path);
    char buf[MAX_LINE], word[32];
    unsigned char bytes[MAX_LINE / 2];
    Controller *ctrl = NULL;
    while (fgets(buf, sizeof buf, f)) {
        buf[strcspn(buf, "\r\n")] = 0;
        spf->lines = realloc(spf->lines, sizeof(char *) * (spf->nlines + 1));
        spf->lines[spf->nlines] = strdup(buf);
        int line = spf->nlines++, pos = 0, a = 0, b = -1;
        if (sscanf(buf, " %31s %n", word, &pos) != 1 || word[0] == '#')
            continue;
        char *rest = buf + pos;
        if (!strcmp(word, "bus"))
            spf->bus = (int)strtol(rest, NULL, 0);
        else if (!strcmp(word, "controller") && spf->ncontrollers < 32) {
            ctrl = &spf->controllers[spf->ncontrollers++];
            memset(ctrl, 0, sizeof *ctrl);
            ctrl->number = (int)strtol(rest, NULL, 0);
        } else if (!strcmp(word, "password") && ctrl) {
            snprintf(ctrl->password, sizeof ctrl->password, "%s", rest);
            ctrl->has_password = 1;
        } else if (!strcmp(word, "memory") && ctrl && ctrl->nregions < MAX_ITEMS) {
            char *end;
            a = (int)strtol(rest, &end, 0);
            b = (int)strtol(end, &end, 0);
            Region *r = &ctrl->regions[ctrl->nregions++];
            r->page = a;
            r->addr = b;
            r->line = line;
            r->len = parse_hex(end, bytes, sizeof bytes);
            r->bytes = malloc(r->len + 1);
            memcpy(r->bytes, bytes, r->len);
        } else if (!strcmp(word, "table") && ctrl && ctrl->ntables < MAX_ITEMS) {
            char *end;
            Table *t = &ctrl->tables[ctrl->ntables++];
            t->index = (int)strtol(rest, &end, 0);
            t->sub = *end == '/' ? (int)strtol(end + 1, &end, 0) : -1;
            t->line = line;
            t->len = parse_hex(end, t->bytes, MAX_DATA);
        }
    }
    fclose(f);
}

static void save_device(Spf *spf)
{
    FILE *f = fopen(spf->path, "w");
    if (!f)
        return;
    for (int i = 0; i < spf->nlines; i++) {
        const Region *region = NULL;
        const Table *table = NULL;
        for (int c = 0; c < spf->ncontrollers; c++) {
            for (int r = 0; r < spf->controllers[c].nregions; r++)
                if (spf->controllers[c].regions[r].line == i)
                    region = &spf->controllers[c].regions[r];
            for (int t = 0; t < spf->controllers[c].ntables; t++)
                if (spf->controllers[c].tables[t].line == i)
                    table = &spf->controllers[c].tables[t];
        }
        const unsigned char *bytes = NULL;
        int len = 0;
        if (region) {
            fprintf(f, "memory 0x%02X 0x%04X", region->page, region->addr);
            bytes = region->bytes;
            len = region->len;
        } else if (table) {
            fprintf(f, table->sub < 0 ? "table %d" : "table %d/%d", table->index, table->sub);
            bytes = table->bytes;
            len = table->len;
        } else
            fputs(spf->lines[i], f);
        for (int k = 0; k < len; k++)
            fprintf(f, " %02X", bytes[k]);
        fputc('\n', f);
    }
    fclose(f);
}

/* The addressed controller, or the reason why nothing answers. */
static int addressed(Spf *spf, Controller **ctrl)
{
    if (!spf->online) {
        if (!spf->auto_online || !spf->port_open)
            return COM_PORT_NOT_ONLINE;
        spf->online = 1;
    }
    if (spf->bus < 0 || (spf->adr_bus != 255 && spf->adr_bus != spf->bus))
        return NO_ANSWER;
    for (int c = 0; c < spf->ncontrollers; c++)
        if (spf->controllers[c].number == spf->adr_controller) {
            *ctrl = &spf->controllers[c];
            return OK;
        }
    return NO_ANSWER;
}

static unsigned char *memory_byte(Controller *ctrl, int page, int addr)
{
    for (int r = 0; r < ctrl->nregions; r++) {
        Region *region = &ctrl->regions[r];
        if (region->page == page && addr >= region->addr && addr < region->addr + region->len)
            return &region->bytes[addr - region->addr];
    }
    return NULL;
}

static int read_memory(Controller *ctrl, int page, int addr, int len, unsigned char *out)
{
    for (int i = 0; i < len; i++) {
        unsigned char *p = memory_byte(ctrl, page, addr + i);
        if (!p)
            return ADDRESS_NOT_ACCESSIBLE;
        out[i] = *p;
    }
    return OK;
}

static int write_memory(Spf *spf, Controller *ctrl, int page, int addr, int len, const unsigned char *in)
{
    if (!ctrl->logged_in)
        return LOGIN_REQUIRED;
    for (int i = 0; i < len; i++)
        if (!memory_byte(ctrl, page, addr + i))
            return ADDRESS_NOT_ACCESSIBLE;
    for (int i = 0; i < len; i++)
        *memory_byte(ctrl, page, addr + i) = in[i];
    save_device(spf);
    return OK;
}

static Table *find_table(Controller *ctrl, int index, int sub)
{
    for (int t = 0; t < ctrl->ntables; t++)
        if (ctrl->tables[t].index == index && ctrl->tables[t].sub == sub)
            return &ctrl->tables[t];
    return NULL;
}

static int write_table(Spf *spf, Controller *ctrl, int index, int len, const unsigned char *in)
{
    Table *table = find_table(ctrl, index, -1);
    if (!table)
        return INVALID_REQUEST;
    memcpy(table->bytes, in, len);
    table->len = len;
    save_device(spf);
    return OK;
}

void *Create(void)
{
    Spf *spf = calloc(1, sizeof(Spf));
    spf->bus = -1;
    spf->auto_online = 1;
    return spf;
}

void Destroy(void *handle)
{
    free_device(handle);
    free(handle);
}

void *CreateSL(void)
{
    return calloc(1, 1);
}

void DestroySL(void *handle)
{
    free(handle);
}

int GetErrStr(void *handle, int err, char *str)
{
    const char *text = "unknown error";
    switch (err) {
    case OK: text = "no error"; break;
    case COM_PORT_UNAVAILABLE: text = "port cannot be opened"; break;
    case COM_PORT_NOT_ONLINE: text = "port not online"; break;
    case INVALID_COMMAND: text = "invalid command"; break;
    case TOO_MANY_DATA_BYTES: text = "too many data bytes"; break;
    case NO_ANSWER: text = "no answer"; break;
    case INVALID_PARAMETER: text = "invalid parameter"; break;
    case ADDRESS_NOT_ACCESSIBLE: text = "address not accessible"; break;
    case INVALID_REQUEST: text = "invalid request"; break;
    case INVALID_LOGIN: text = "invalid login"; break;
    case LOGIN_REQUIRED: text = "login required"; break;
    }
    strcpy(str, text);
    return OK;
}

int SetKomPort(void *handle, int type, void *settings)
{
    Spf *spf = handle;
    spf->port_open = spf->online = 0;
    if (type == 1 ? ((SettingsCom *)settings)->port < 1 : ((SettingsTcp *)settings)->host[0] == 0)
        return COM_PORT_UNAVAILABLE;
    load_device(spf);
    spf->port_open = 1;
    return OK;
}

int SetBusAdr(void *handle, int type, const unsigned char *adr)
{
    Spf *spf = handle;
    spf->adr_bus = type == 0 ? 255 : adr[0];
    spf->adr_controller = type >= 2 ? adr[1] : 0;
    return OK;
}

int AutoOnline(void *handle, int on)
{
    ((Spf *)handle)->auto_online = on;
    return OK;
}

int Online(void *handle)
{
    Spf *spf = handle;
    if (!spf->port_open)
        return COM_PORT_UNAVAILABLE;
    spf->online = 1;
    return OK;
}

int Offline(void *handle)
{
    ((Spf *)handle)->online = 0;
    return OK;
}

unsigned char IsOnline(void *handle)
{
    return (unsigned char)((Spf *)handle)->online;
}

int Login(void *handle, const char *password)
{
    Controller *ctrl;
    int result = addressed(handle, &ctrl);
    if (result != OK)
        return result;
    if (!password) {
        ctrl->logged_in = 0;
        return OK;
    }
    if (ctrl->has_password && strcmp(ctrl->password, password))
        return INVALID_LOGIN;
    ctrl->logged_in = 1;
    return OK;
}

int SendRecMsg(void *handle, SpfMsg *msg)
{
    Spf *spf = handle;
    Controller *ctrl;
    int result = addressed(spf, &ctrl);
    if (result != OK)
        return result;
    const unsigned char *d = msg->data;
    unsigned char reply[MAX_DATA];
    int len = 0;
    switch (msg->cmd) {
    case 0: /* read area, 8-bit address */
    case 4: /* read area, 16-bit address */
    case 1: /* write area, 8-bit address */
    case 5: { /* write area, 16-bit address */
        int wide = msg->cmd >= 4, header = wide ? 3 : 2;
        if (msg->len < header)
            return INVALID_PARAMETER;
        int addr = wide ? d[0] << 8 | d[1] : d[0];
        int page = d[header - 1] & 0xC0, count = (d[header - 1] & 0x3F) + 1;
        if (msg->cmd & 1) {
            if (msg->len - header != count)
                return INVALID_PARAMETER;
            result = write_memory(spf, ctrl, page, addr, count, d + header);
        } else {
            result = read_memory(ctrl, page, addr, count, reply);
            len = count;
        }
        break;
    }
    case 2: { /* read table: index, then the input bytes as sub-index */
        if (msg->len < 1)
            return INVALID_PARAMETER;
        Table *table = find_table(ctrl, d[0], msg->len > 1 ? d[1] : -1);
        if (!table)
            return INVALID_REQUEST;
        memcpy(reply, table->bytes, len = table->len);
        break;
    }
    case 3: /* write table, 8-bit index; the reply is 1 when it took */
        if (msg->len < 1)
            return INVALID_PARAMETER;
        result = write_table(spf, ctrl, d[0], msg->len - 1, d + 1);
        reply[0] = 1;
        len = 1;
        break;
    case 7: /* write table, 16-bit index; the reply repeats the index */
        if (msg->len < 2)
            return INVALID_PARAMETER;
        result = write_table(spf, ctrl, d[0] << 8 | d[1], msg->len - 2, d + 2);
        reply[0] = d[0];
        reply[1] = d[1];
        len = 2;
        break;
    default:
        return INVALID_COMMAND;
    }
    if (result != OK)
        return result;
    msg->len = (unsigned char)len;
    memcpy(msg->data, reply, len);
    return OK;
}

int RdTable(void *handle, unsigned short index, SpfData *data)
{
    Controller *ctrl;
    int result = addressed(handle, &ctrl);
    if (result != OK)
        return result;
    Table *table = find_table(ctrl, index, -1);
    if (!table)
        return INVALID_REQUEST;
    memcpy(data->data, table->bytes, data->len = (unsigned char)table->len);
    return OK;
}

int WrTable(void *handle, unsigned short index, SpfData *data)
{
    Controller *ctrl;
    int result = addressed(handle, &ctrl);
    return result != OK ? result : write_table(handle, ctrl, index, data->len, data->data);
}

int RdWrTable(void *handle, unsigned short index, SpfData *data)
{
    SpfData old;
    int result = RdTable(handle, index, &old);
    if (result == OK && (result = WrTable(handle, index, data)) == OK)
        *data = old;
    return result;
}

int WrRdTable(void *handle, unsigned short index, SpfData *data)
{
    int result = WrTable(handle, index, data);
    return result != OK ? result : RdTable(handle, index, data);
}
