/*
 * STAND-IN, not the vendor's driver: a plain C replacement for the native library dralato.dlp.driver.dll and
 * the DLP device behind it, neither of which can be had here. It simulates the devices that the setting
 * DLP_STUB_DEVICES lists (ADAPTER=MAC pairs, comma-separated) so that src/DLPApi.cs and src/DLPDriver.cs can
 * run and be tested. Every answer is computed from the arguments and the simulated device state.
 * Built into the output folder by stubs/dlpstub.targets; see README.md.
 */
#include <math.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

enum { OK = 0, INVALID_LICENSE = 1, ERROR_COMMAND = 2, CANNOT_FIND_DLP = 254, UNKNOWN_ERROR = 255 };
enum { COMM_ERROR = 1, DDR_OR_DMD_INITIAL_ERROR = 2, VERSION_ERROR = 4 };
enum { DMD_NONE = 0, XGA = 1, FHD_G = 2, FHD_B = 3, DLP6500 = 14, DLP9000X = 15 };

#define MAX_DEVICES 256
#define DATA_BITS 64
#define DDR_ROWS 32768 /* rows one DDR holds; the device has two */
#define FIRMWARE_CHUNK 4096
#define NPF_PREFIX "\\Device\\NPF_"

typedef struct {
    char adapter[64];
    uint8_t mac[6];
    uint32_t version, serial, custom_id, n, dmd, controller;
    uint32_t start_row, rows, start_col, cols, data_start_line, trigger, interval, pitch;
    uint8_t display_mode[3];
    int floated, overclock, self_protection, compensation, reduce_ratio, overflow, mask_loaded, mask_enable;
    int32_t mask_offset;
    uint8_t *mask;
    uint32_t reduce[4], regs[256], ready_threshold, pso_count;
    uint64_t buffered;
} device;

typedef struct {
    device *dev; /* the device the last connect reached */
    char adapter[64];
    uint8_t adapter_mac[6], mac[6];
    int open;
    int32_t packet_size, packet_count, packet_interval, transmission;
} handle;

typedef struct {
    uint8_t inverse, mirror, reverse;
} display_mode;

typedef struct {
    uint8_t all_ddr_init, self_protection, reserved, over_speed, ddr1_full, ddr0_full, ddr1_init, ddr0_init;
    uint8_t self_protection_on, dmd_init_done, compress_data_done, data_ready, data_inner_ready, encry_ok;
    uint32_t inner_connected_dmd;
    uint8_t data_overflow, overclock_mode, uniformity_mask_load;
    int32_t origin_data;
} ram_state;

static device devices[MAX_DEVICES];
static int device_count = -1;

static void parse_mac(const char *s, uint8_t *mac)
{
    unsigned v[6] = {0};
    sscanf(s, "%x%*1[-:]%x%*1[-:]%x%*1[-:]%x%*1[-:]%x%*1[-:]%x", &v[0], &v[1], &v[2], &v[3], &v[4], &v[5]);
    for (int i = 0; i < 6; i++)
        mac[i] = (uint8_t)v[i];
}

static void full_window(device *d);

/* Reads DLP_STUB_DEVICES once; each device then keeps its state for the life of the process. */
static void load_devices(void)
{
    if (device_count >= 0)
        return;
    device_count = 0;
    const char *env = getenv("DLP_STUB_DEVICES");
    char *list = strdup(env ? env : ""), *save = NULL;
    for (char *item = strtok_r(list, ",", &save); item && device_count < MAX_DEVICES; item = strtok_r(NULL, ",", &save)) {
        char *eq = strchr(item, '=');
        if (!eq)
            continue;
        device *d = &devices[device_count++];
        *eq = 0;
        snprintf(d->adapter, sizeof d->adapter, "%s", item);
        parse_mac(eq + 1, d->mac);
        d->version = 0x0102; /* factory values */
        d->serial = (uint32_t)d->mac[3] << 16 | d->mac[4] << 8 | d->mac[5];
        d->custom_id = 1;
        d->n = 4;
        d->dmd = FHD_G;
        d->controller = 4;
        d->interval = 10;
        d->pitch = 1;
        d->ready_threshold = 1;
        full_window(d);
    }
    free(list);
}

static void geometry(const device *d, uint32_t *width, uint32_t *height, double *pixel)
{
    switch (d->dmd) {
    case XGA: *width = 1024; *height = 768; *pixel = 13.68; break;
    case FHD_G:
    case FHD_B: *width = 1920; *height = 1080; *pixel = 10.8; break;
    case DLP6500: *width = 1920; *height = 1080; *pixel = 7.56; break;
    case DLP9000X: *width = 2560; *height = 1600; *pixel = 7.56; break;
    default: *width = 0; *height = 0; *pixel = 0; break;
    }
}

static uint32_t full_width(const device *d) { uint32_t w, h; double p; geometry(d, &w, &h, &p); return w; }
static uint32_t full_height(const device *d) { uint32_t w, h; double p; geometry(d, &w, &h, &p); return h; }
static double pixel_size(const device *d) { uint32_t w, h; double p; geometry(d, &w, &h, &p); return p; }
static uint32_t stride_bits(const device *d) { return (full_width(d) + DATA_BITS - 1) / DATA_BITS * DATA_BITS; }
/* The scan tilt angle: tan = 1/N (an N of 0 counts as 1). */
static double angle(const device *d) { return atan(1.0 / (d->n ? d->n : 1)); }
/* The distance the image moves with one row: the pixel size times the sine of the scan angle. */
static double grid_size(const device *d) { return pixel_size(d) * sin(angle(d)); }

static void full_window(device *d)
{
    d->start_row = d->start_col = 0;
    d->rows = full_height(d);
    d->cols = full_width(d);
}

static int valid_dmd(uint32_t dmd)
{
    return dmd == DMD_NONE || dmd == XGA || dmd == FHD_G || dmd == FHD_B || dmd == DLP6500 || dmd == DLP9000X;
}

static const char *adapter_of(const char *npf_name)
{
    size_t len = strlen(NPF_PREFIX);
    return strncmp(npf_name, NPF_PREFIX, len) == 0 ? npf_name + len : npf_name;
}

static device *find_device(const char *adapter, const uint8_t *mac)
{
    load_devices();
    for (int i = 0; i < device_count; i++)
        if (strcmp(devices[i].adapter, adapter) == 0 && memcmp(devices[i].mac, mac, 6) == 0)
            return &devices[i];
    return NULL;
}

/* adapter_mac NULL: read the adapter's MAC from /sys/class/net. */
static handle *new_handle(const char *adapter, const uint8_t *adapter_mac, const uint8_t *mac)
{
    handle *h = calloc(1, sizeof *h);
    snprintf(h->adapter, sizeof h->adapter, "%s", adapter);
    memcpy(h->mac, mac, 6);
    h->packet_size = 1024;
    h->packet_count = 16;
    if (adapter_mac) {
        memcpy(h->adapter_mac, adapter_mac, 6);
    } else {
        char path[128], text[32] = "";
        snprintf(path, sizeof path, "/sys/class/net/%s/address", adapter);
        FILE *f = fopen(path, "r");
        if (f) {
            if (fgets(text, sizeof text, f))
                parse_mac(text, h->adapter_mac);
            fclose(f);
        }
    }
    return h;
}

/* Device commands need a handle whose link is open. */
static int open_device(handle *h, device **d)
{
    if (!h)
        return CANNOT_FIND_DLP;
    if (!h->open)
        return ERROR_COMMAND;
    *d = h->dev;
    return OK;
}

#define DEVICE(h) device *d; { int code_ = open_device(h, &d); if (code_ != OK) return code_; }

/* ---- discovery and connection ---- */

static int find_on_adapter(const char *npf_name, const uint8_t *adapter_mac, handle **list, int max, int *count)
{
    load_devices();
    const char *adapter = adapter_of(npf_name);
    *count = 0;
    for (int i = 0; i < device_count && *count < max; i++)
        if (strcmp(devices[i].adapter, adapter) == 0)
            list[(*count)++] = new_handle(adapter, adapter_mac, devices[i].mac);
    return *count ? OK : CANNOT_FIND_DLP;
}

int findDlpFromNpfName(const char *npf_name, const uint8_t *adapter_mac, handle **dlp)
{
    int count;
    *dlp = NULL;
    return find_on_adapter(npf_name, adapter_mac, dlp, 1, &count);
}

int findDlpFromNpfNameEx(const char *npf_name, const uint8_t *adapter_mac, handle **list, int *count)
{
    return find_on_adapter(npf_name, adapter_mac, list, MAX_DEVICES, count);
}

int findAllDevices(handle **list, int *count)
{
    load_devices();
    for (*count = 0; *count < device_count; (*count)++)
        list[*count] = new_handle(devices[*count].adapter, NULL, devices[*count].mac);
    return *count ? OK : CANNOT_FIND_DLP;
}

int create(const char *npf_name, const uint8_t *adapter_mac, const uint8_t *mac, handle **dlp)
{
    *dlp = new_handle(adapter_of(npf_name), adapter_mac, mac);
    return OK;
}

int connectDlp(handle *h, int32_t *status)
{
    if (!h)
        return CANNOT_FIND_DLP;
    h->dev = find_device(h->adapter, h->mac);
    h->open = h->dev != NULL;
    if (!h->dev) {
        *status = COMM_ERROR;
        return OK;
    }
    h->dev->floated = 0;
    *status = (h->dev->dmd == DMD_NONE ? DDR_OR_DMD_INITIAL_ERROR : 0) | (h->dev->version == 0 ? VERSION_ERROR : 0);
    full_window(h->dev);
    return OK;
}

int closeDlp(handle *h)
{
    if (!h)
        return CANNOT_FIND_DLP;
    h->open = 0;
    return OK;
}

int releaseDlp(handle **h)
{
    if (!h || !*h)
        return CANNOT_FIND_DLP;
    free(*h);
    *h = NULL;
    return OK;
}

int resetDlp(handle *h, uint8_t *success)
{
    DEVICE(h);
    full_window(d);
    d->buffered = 0;
    d->overflow = 0;
    *success = 1;
    return OK;
}

int getDlpMac(handle *h, uint8_t *mac)
{
    if (!h)
        return CANNOT_FIND_DLP;
    memcpy(mac, h->dev ? h->dev->mac : h->mac, 6);
    return OK;
}

int getNetworkInterfaceMac(handle *h, uint8_t *mac)
{
    if (!h)
        return CANNOT_FIND_DLP;
    memcpy(mac, h->adapter_mac, 6);
    return OK;
}

/* ---- device information ---- */

int getVersion(handle *h, uint32_t *v) { DEVICE(h); *v = d->version; return OK; }
int getSerialNo(handle *h, uint32_t *v) { DEVICE(h); *v = d->serial; return OK; }
int getCustomId(handle *h, uint32_t *v) { DEVICE(h); *v = d->custom_id; return OK; }
int getN(handle *h, uint32_t *v) { DEVICE(h); *v = d->n; return OK; }
int getDmdType(handle *h, uint32_t *v) { DEVICE(h); *v = d->dmd; return OK; }
int getControllerVersion(handle *h, uint32_t *v) { DEVICE(h); *v = d->controller; return OK; }
int getRad(handle *h, double *v) { DEVICE(h); *v = angle(d); return OK; }
int getSin(handle *h, double *v) { DEVICE(h); *v = sin(angle(d)); return OK; }
int getCos(handle *h, double *v) { DEVICE(h); *v = cos(angle(d)); return OK; }
int getTan(handle *h, double *v) { DEVICE(h); *v = tan(angle(d)); return OK; }
int getCot(handle *h, double *v) { DEVICE(h); *v = 1.0 / tan(angle(d)); return OK; }
int getPixelSize(handle *h, double *v) { DEVICE(h); *v = pixel_size(d); return OK; }
int getGridSize(handle *h, double *v) { DEVICE(h); *v = grid_size(d); return OK; }
int getStrideBits(handle *h, uint32_t *v) { DEVICE(h); *v = stride_bits(d); return OK; }
int getPaddingBits(handle *h, int32_t *v) { DEVICE(h); *v = (int32_t)(stride_bits(d) - full_width(d)); return OK; }
int getDataBitsWidth(handle *h, uint32_t *v) { DEVICE(h); *v = DATA_BITS; return OK; }
/* Triangle data carries half a pixel's facula, packed in half the data word. */
int getTriangleDataBitsWidth(handle *h, uint32_t *v) { DEVICE(h); *v = DATA_BITS / 2; return OK; }
/* The facula of one pixel is a square of the pixel size turned by the scan angle. */
int getFaculaBoundingBoxWidth(handle *h, double *v) { DEVICE(h); *v = pixel_size(d) * (cos(angle(d)) + sin(angle(d))); return OK; }
int getFaculaBoundingBoxHeight(handle *h, double *v) { DEVICE(h); *v = pixel_size(d) * (cos(angle(d)) + sin(angle(d))); return OK; }
int getTriangleFaculaBoundingBoxWidth(handle *h, double *v) { DEVICE(h); *v = pixel_size(d) * cos(angle(d)); return OK; }

int getFullArea(handle *h, uint32_t *width, uint32_t *height)
{
    DEVICE(h);
    *width = full_width(d);
    *height = full_height(d);
    return OK;
}

/* ---- factory settings ---- */

int setVersion(handle *h, uint32_t version, uint32_t n, uint32_t dmd, uint32_t controller, uint8_t *success)
{
    DEVICE(h);
    if (!valid_dmd(dmd))
        return ERROR_COMMAND;
    d->version = version;
    d->n = n;
    d->dmd = dmd;
    d->controller = controller;
    *success = 1;
    return OK;
}

int setCustomerID(handle *h, uint32_t custom_id, uint32_t serial, uint8_t *success)
{
    DEVICE(h);
    d->custom_id = custom_id;
    d->serial = serial;
    *success = 1;
    return OK;
}

int setMacAddress(handle *h, uint32_t last_byte, uint8_t *success)
{
    DEVICE(h);
    if (last_byte > 0xFF)
        return ERROR_COMMAND;
    d->mac[5] = (uint8_t)last_byte;
    memcpy(h->mac, d->mac, 6);
    *success = 1;
    return OK;
}

/* ---- display window and triggering ---- */

int getDisplayArea(handle *h, uint32_t *rows, uint32_t *columns)
{
    DEVICE(h);
    *rows = d->rows;
    *columns = d->cols;
    return OK;
}

/* Keeps a window of count lines from start; one past the DMD's edge (limit) is declined. */
static uint8_t set_window(uint32_t *first, uint32_t *lines, uint32_t start, uint32_t count, uint32_t limit)
{
    if (count == 0 || (uint64_t)start + count > limit)
        return 0;
    *first = start;
    *lines = count;
    return 1;
}

int setDisplayRows(handle *h, uint32_t start, uint32_t rows, uint8_t *success)
{
    DEVICE(h);
    *success = set_window(&d->start_row, &d->rows, start, rows, full_height(d));
    return OK;
}

int setDisplayColumns(handle *h, uint32_t start, uint32_t columns, uint8_t *success)
{
    DEVICE(h);
    *success = set_window(&d->start_col, &d->cols, start, columns, full_width(d));
    return OK;
}

int setDataStartLine(handle *h, uint32_t line, uint8_t *success)
{
    DEVICE(h);
    d->data_start_line = line;
    *success = 1;
    return OK;
}

int setDisplayMode(handle *h, display_mode mode, uint8_t *success)
{
    DEVICE(h);
    d->display_mode[0] = mode.inverse;
    d->display_mode[1] = mode.mirror;
    d->display_mode[2] = mode.reverse;
    *success = 1;
    return OK;
}

/* Floats the mirrors: the DMD is no longer initialised until the next connect. */
int floatDlp(handle *h, uint8_t *success)
{
    DEVICE(h);
    d->floated = 1;
    *success = 1;
    return OK;
}

int setTriggerMode(handle *h, uint32_t mode, uint8_t *success)
{
    DEVICE(h);
    if (mode > 3)
        return ERROR_COMMAND;
    d->trigger = mode;
    *success = 1;
    return OK;
}

int setDlpSimulateTriggerInterval(handle *h, uint32_t interval, uint8_t *success)
{
    DEVICE(h);
    *success = interval > 0;
    if (*success)
        d->interval = interval;
    return OK;
}

int setTriggerPitch(handle *h, uint32_t pitch, uint8_t *success)
{
    DEVICE(h);
    d->pitch = pitch;
    *success = 1;
    return OK;
}

/* One grid a trigger interval, over the rows given. */
int getBaseVelocity(handle *h, uint32_t start_rows, uint32_t total_rows, double *velocity)
{
    DEVICE(h);
    if (total_rows < start_rows)
        return ERROR_COMMAND;
    *velocity = grid_size(d) * (total_rows - start_rows) / d->interval;
    return OK;
}

/* ---- status and registers ---- */

/* The DMD runs too fast when the trigger interval is under 2 ms, or under 1 ms when overclocked. */
static int over_speed(const device *d) { return d->interval < (d->overclock ? 1u : 2u); }

int getRamState(handle *h, ram_state *state, uint8_t *success)
{
    DEVICE(h);
    memset(state, 0, sizeof *state);
    state->all_ddr_init = state->ddr0_init = state->ddr1_init = d->dmd != DMD_NONE;
    state->dmd_init_done = d->dmd != DMD_NONE && !d->floated;
    state->over_speed = over_speed(d);
    state->self_protection_on = d->self_protection;
    state->self_protection = d->self_protection && over_speed(d);
    state->ddr0_full = d->buffered >= DDR_ROWS;
    state->ddr1_full = d->buffered >= 2 * DDR_ROWS;
    state->compress_data_done = d->buffered > 0;
    state->data_ready = state->data_inner_ready = d->buffered >= d->ready_threshold;
    state->inner_connected_dmd = d->dmd;
    state->data_overflow = d->overflow;
    state->overclock_mode = d->overclock;
    state->uniformity_mask_load = d->mask_loaded;
    state->origin_data = (int32_t)d->regs[0];
    *success = 1;
    return OK;
}

int getTemperature(handle *h, double *temperature)
{
    DEVICE(h);
    *temperature = 30.0 + (d->overclock ? 10.0 : 0.0) + (d->trigger ? 5.0 : 0.0);
    return OK;
}

int getDlpReg(handle *h, uint32_t id, uint32_t *value)
{
    DEVICE(h);
    if (id >= 256)
        return ERROR_COMMAND;
    *value = d->regs[id];
    return OK;
}

int setDlpReg(handle *h, uint32_t id, uint32_t value, uint8_t *success)
{
    DEVICE(h);
    if (id >= 256)
        return ERROR_COMMAND;
    d->regs[id] = value;
    *success = 1;
    return OK;
}

int getSelfProtectionEnableStatus(handle *h, uint8_t *enabled)
{
    DEVICE(h);
    *enabled = (uint8_t)d->self_protection;
    return OK;
}

int setSelfProtectionEnableStatus(handle *h, uint8_t enabled, uint8_t *success)
{
    DEVICE(h);
    d->self_protection = enabled != 0;
    *success = 1;
    return OK;
}

/* The compensation register takes a pixel size of 0 to 255, and 0 when compensation is off. */
int setCompensationValue(handle *h, uint8_t compensate, int32_t *pixel, uint8_t *success)
{
    DEVICE(h);
    d->compensation = !compensate ? 0 : *pixel < 0 ? 0 : *pixel > 255 ? 255 : *pixel;
    *pixel = d->compensation;
    *success = 1;
    return OK;
}

/* ---- transmission: kept per handle, on any handle ---- */

#define HANDLE_SETTING(get, set, field, valid)                                     \
    int get(handle *h, int32_t *value)                                             \
    {                                                                              \
        if (!h)                                                                    \
            return CANNOT_FIND_DLP;                                                \
        *value = h->field;                                                         \
        return OK;                                                                 \
    }                                                                              \
    int set(handle *h, int32_t value)                                              \
    {                                                                              \
        if (!h)                                                                    \
            return CANNOT_FIND_DLP;                                                \
        if (!(valid))                                                              \
            return ERROR_COMMAND;                                                  \
        h->field = value;                                                          \
        return OK;                                                                 \
    }

HANDLE_SETTING(getPacketSize, setPacketSize, packet_size, value >= 64 && value <= 9000)
HANDLE_SETTING(getPacketCount, setPacketCount, packet_count, value >= 1)
HANDLE_SETTING(getPacketInterval, setPacketInterval, packet_interval, value >= 0)
HANDLE_SETTING(getTransmissionMode, setTransmissionMode, transmission, value == 0 || value == 1)

/* ---- overclock, brightness reduction, firmware ---- */

int setOverclock(handle *h, uint8_t enable, uint8_t *success)
{
    DEVICE(h);
    d->overclock = enable != 0;
    *success = 1;
    return OK;
}

int setReduceRatio(handle *h, uint32_t ratio, uint8_t *success)
{
    DEVICE(h);
    if (ratio > 3)
        return ERROR_COMMAND;
    d->reduce_ratio = (int)ratio;
    *success = 1;
    return OK;
}

int setReduceParameter(handle *h, uint32_t row_offset, uint32_t total_rows, uint32_t cols_start, uint32_t cols_end, uint8_t *success)
{
    DEVICE(h);
    *success = cols_start <= cols_end && cols_end <= full_width(d) && (uint64_t)row_offset + total_rows <= full_height(d);
    if (*success) {
        d->reduce[0] = row_offset;
        d->reduce[1] = total_rows;
        d->reduce[2] = cols_start;
        d->reduce[3] = cols_end;
    }
    return OK;
}

int updateFireware(handle *h, const uint8_t *data, int32_t length, void (*progress)(int32_t, int32_t, int32_t))
{
    DEVICE(h);
    if (!data || length <= 0)
        return ERROR_COMMAND;
    for (int32_t written = 0; written < length;) {
        written += length - written < FIRMWARE_CHUNK ? length - written : FIRMWARE_CHUNK;
        if (progress)
            progress(written, length, 0);
    }
    return OK;
}

/* ---- GLE: this stand-in's run-length format, pairs of (count 1 to 255, byte) ---- */

/* The expanded size, or -1 when the data is not well formed. */
static int64_t gle_expanded_size(const uint8_t *gle, int64_t len)
{
    int64_t size = 0;
    if (len < 0 || len % 2 || (len && !gle))
        return -1;
    for (int64_t i = 0; i < len; i += 2) {
        if (gle[i] == 0)
            return -1;
        size += gle[i];
    }
    return size;
}

int compressGLE(const uint8_t *data, int32_t len, uint8_t *gle, int32_t *gle_len)
{
    if (len < 0 || (len && (!data || !gle)))
        return ERROR_COMMAND;
    *gle_len = 0;
    for (int32_t i = 0, run; i < len; i += run) {
        for (run = 1; i + run < len && run < 255 && data[i + run] == data[i]; run++)
            ;
        gle[(*gle_len)++] = (uint8_t)run;
        gle[(*gle_len)++] = data[i];
    }
    return OK;
}

int decompressGLE(const uint8_t *gle, int32_t len, uint8_t *data, int32_t *data_len)
{
    if (gle_expanded_size(gle, len) < 0)
        return UNKNOWN_ERROR;
    *data_len = 0;
    for (int32_t i = 0; i < len; i += 2) {
        memset(data + *data_len, gle[i + 1], gle[i]);
        *data_len += gle[i];
    }
    return OK;
}

/* ---- sending, showing and pulses ---- */

/* Buffers rows in the two DDRs; what does not fit is lost and flagged. */
static void buffer_rows(device *d, uint64_t rows)
{
    d->buffered += rows;
    if (d->buffered > 2 * DDR_ROWS) {
        d->buffered = 2 * DDR_ROWS;
        d->overflow = 1;
    }
}

int sendData(handle *h, const uint8_t *gle, uint64_t len, int32_t *taken)
{
    DEVICE(h);
    int64_t size = gle_expanded_size(gle, (int64_t)len);
    if (size < 0)
        return UNKNOWN_ERROR;
    if (stride_bits(d) == 0)
        return ERROR_COMMAND;
    buffer_rows(d, (uint64_t)size / (stride_bits(d) / 8));
    *taken = (int32_t)len;
    return OK;
}

int sendStripGleData(handle *h, const uint8_t *gle, uint64_t len, int32_t strip_rows, int32_t *taken)
{
    DEVICE(h);
    if (gle_expanded_size(gle, (int64_t)len) < 0)
        return UNKNOWN_ERROR;
    if (strip_rows < 0)
        return ERROR_COMMAND;
    buffer_rows(d, (uint64_t)strip_rows);
    *taken = (int32_t)len;
    return OK;
}

int GetSendDataHandler(void **handler)
{
    *handler = (void *)sendData;
    return OK;
}

/* A frame of one bit a pixel fills the DMD: stride bits / 8 bytes a row, full height rows. */
int showBitmap(handle *h, const uint8_t *data, uint64_t len, int32_t *taken)
{
    DEVICE(h);
    uint64_t frame = (uint64_t)stride_bits(d) / 8 * full_height(d);
    if (!data || frame == 0)
        return ERROR_COMMAND;
    *taken = (int32_t)(len < frame ? len : frame);
    return OK;
}

int showBitmapEx(handle *h, const uint8_t *data, int32_t stride, int32_t height, uint64_t len, int32_t *taken)
{
    DEVICE(h);
    if (!data || stride <= 0 || height <= 0 || (uint64_t)stride * height > len || full_height(d) == 0)
        return ERROR_COMMAND;
    *taken = stride * (height < (int32_t)full_height(d) ? height : (int32_t)full_height(d));
    return OK;
}

/* Each pulse shows one buffered row. */
int setSimPsoCount(handle *h, uint32_t count, uint8_t *success)
{
    DEVICE(h);
    d->pso_count += count;
    d->buffered -= count < d->buffered ? count : d->buffered;
    *success = 1;
    return OK;
}

int getPsoCount(handle *h, uint32_t *count) { DEVICE(h); *count = d->pso_count; return OK; }
int getRemainedRows(handle *h, uint32_t *rows) { DEVICE(h); *rows = (uint32_t)d->buffered; return OK; }
int getRemaindPsoCount(handle *h, uint32_t *count) { DEVICE(h); *count = (uint32_t)d->buffered; return OK; }

int setDataReadyThresholdRows(handle *h, uint32_t rows, uint8_t *success)
{
    DEVICE(h);
    d->ready_threshold = rows;
    *success = 1;
    return OK;
}

int checkDataReady(handle *h, uint32_t rows, uint8_t *ready, uint8_t *success)
{
    DEVICE(h);
    *ready = d->buffered >= rows;
    *success = 1;
    return OK;
}

/* ---- scan data ---- */

/* Cuts the bitmap into strips as wide as the DMD; each bitmap row becomes one row of stride bits. */
int generateScanDataFromBitmap(handle *h, const uint8_t *bmp, int32_t bits_per_pixel, int32_t stride, int32_t height,
                               uint8_t *scan, int32_t *strip_size, int32_t *strip_count, int32_t direction)
{
    DEVICE(h);
    uint32_t width = full_width(d), row_bytes = stride_bits(d) / 8;
    if ((bits_per_pixel != 1 && bits_per_pixel != 8) || width == 0 || stride <= 0 || height <= 0 || direction < 0 || direction > 1)
        return ERROR_COMMAND;
    int64_t pixels = (int64_t)stride * 8 / bits_per_pixel;
    *strip_count = (int32_t)((pixels + width - 1) / width);
    *strip_size = (int32_t)(row_bytes * height);
    memset(scan, 0, (size_t)*strip_size * *strip_count);
    for (int32_t y = 0; y < height; y++) {
        const uint8_t *row = bmp + (int64_t)y * stride;
        uint8_t *out = scan + (int64_t)(direction ? height - 1 - y : y) * row_bytes;
        for (int64_t x = 0; x < pixels; x++) {
            int lit = bits_per_pixel == 1 ? row[x / 8] >> (7 - x % 8) & 1 : row[x] != 0;
            uint32_t column = (uint32_t)(x % width);
            if (lit)
                out[x / width * *strip_size + column / 8] |= (uint8_t)(0x80 >> column % 8);
        }
    }
    return OK;
}

/* ---- uniformity ---- */

int sendUniformityMask(handle *h, const uint8_t *mask, int32_t stride, int32_t height, uint64_t len, int32_t *taken)
{
    DEVICE(h);
    if (!mask || stride <= 0 || height <= 0 || (uint64_t)stride * height > len)
        return ERROR_COMMAND;
    *taken = stride * height;
    free(d->mask);
    d->mask = malloc((size_t)*taken);
    memcpy(d->mask, mask, (size_t)*taken);
    d->mask_loaded = 1;
    return OK;
}

/* One mask byte a percent value, percent x 255 / 100, in reverse order when flipped. */
int setUniformity(handle *h, const int32_t *percent, int32_t count, uint32_t mode, uint8_t flip, int32_t *len, uint8_t *result)
{
    DEVICE(h);
    if (mode > 1 || count < 0 || (count && !percent))
        return ERROR_COMMAND;
    for (int32_t i = 0; i < count; i++)
        if (percent[i] < 0 || percent[i] > 100)
            return ERROR_COMMAND;
    for (int32_t i = 0; result && i < count; i++)
        result[flip ? count - 1 - i : i] = (uint8_t)(percent[i] * 255 / 100);
    *len = count;
    return OK;
}

/* An offset past the DMD's edge is declined. */
int setUniformityMaskOffset(handle *h, int32_t offset, uint8_t *success)
{
    DEVICE(h);
    *success = offset >= 0 && (uint32_t)offset < full_height(d);
    if (*success)
        d->mask_offset = offset;
    return OK;
}

int getUniformityMaskOffset(handle *h, int32_t *offset) { DEVICE(h); *offset = d->mask_offset; return OK; }

int setUniformityMaskEnable(handle *h, uint8_t enable, uint8_t *success)
{
    DEVICE(h);
    d->mask_enable = enable != 0;
    *success = 1;
    return OK;
}

int getUniformityMaskEnable(handle *h, uint8_t *enable) { DEVICE(h); *enable = (uint8_t)d->mask_enable; return OK; }

/* ---- licence: a licence server's stand-in, which always refuses ---- */

int dlp_getLicenseDescription(char *text, int32_t *len)
{
    const char *description = "No valid licence is installed.";
    *len = (int32_t)strlen(description);
    memcpy(text, description, (size_t)*len + 1);
    return 0;
}

int dlp_getLicenseInfo(const char **info)
{
    static char request[320];
    char host[256] = "";
    gethostname(host, sizeof host - 1);
    snprintf(request, sizeof request, "Licence request for host %s", host);
    *info = request;
    return 0;
}

int dlp_updateLicense(const char *licence)
{
    (void)licence;
    return 1;
}

int dlp_encrypt(handle *h, int32_t *result)
{
    if (!h)
        return CANNOT_FIND_DLP;
    *result = 0;
    return INVALID_LICENSE;
}

void dlp_is_systenm_administrator(int32_t *result)
{
    *result = geteuid() == 0;
}
