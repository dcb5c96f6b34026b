/* Stand-in for the FTDI D2XX library (ftd2xx.dll, built as libftd2xx.dll.so): exports only the
 * FT_* functions that Welreto.Ftd2xx calls on its paths. The devices come from the environment
 * setting FTD2XX_STANDIN_DEVICES, "SERIAL,DESCRIPTION,LOCATION,HOST:PORT;..."; opening one
 * connects to the device stand-in at HOST:PORT and FT_Read/FT_Write relay bytes unchanged. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include "standin_link.h"

enum { FT_OK = 0, FT_INVALID_HANDLE = 1, FT_DEVICE_NOT_FOUND = 2, FT_DEVICE_NOT_OPENED = 3, FT_IO_ERROR = 4,
       FT_INVALID_PARAMETER = 6 };
enum { OPEN_BY_SERIAL_NUMBER = 1, OPEN_BY_DESCRIPTION = 2, OPEN_BY_LOCATION = 4 };
enum { MAX_DEVICES = 8, DEVICE_TYPE_232R = 5, DEVICE_ID = 0x04036001, PORT_IS_OPEN = 1, VERSION = 0x00030216 };
enum { MODEM_CTS = 0x10, MODEM_DSR = 0x20, MODEM_DCD = 0x80 };
enum { LINE_DTR, LINE_RTS, LINE_BREAK, IN_TASK_STOPPED, LINE_COUNT };

/* Per open handle: the link, the settings it was given and the DTR, RTS and break lines. */
struct device { char serial[16]; char description[64]; uint32_t location; char address[64]; int fd; uint32_t read_timeout; uint8_t latency;
                int lines[LINE_COUNT]; uint32_t event_mask, pipe_retries; void *event; };

#pragma pack(push, 1)
struct list_node { uint32_t flags, type, id, location; char serial[16]; char description[64]; void *handle; };
#pragma pack(pop)

static struct device devices[MAX_DEVICES];
static int device_count = -1;

static void load_devices(void)
{
    if (device_count >= 0) return;
    device_count = 0;
    const char *setting = getenv("FTD2XX_STANDIN_DEVICES");
    char *copy = strdup(setting ? setting : ""), *rest = copy, *entry;
    while ((entry = strsep(&rest, ";")) != NULL && device_count < MAX_DEVICES) {
        struct device *d = &devices[device_count];
        char *serial = strsep(&entry, ","), *description = strsep(&entry, ","), *location = strsep(&entry, ",");
        if (entry == NULL) continue;
        snprintf(d->serial, sizeof d->serial, "%s", serial);
        snprintf(d->description, sizeof d->description, "%s", description);
        d->location = (uint32_t)strtoul(location, NULL, 0);
        snprintf(d->address, sizeof d->address, "%s", entry);
        d->fd = -1;
        d->latency = 16;
        device_count++;
    }
    free(copy);
}

static int open_device(struct device *d, void **handle)
{
    if (d->fd >= 0) return FT_DEVICE_NOT_OPENED;
    d->fd = link_connect(d->address);
    if (d->fd < 0) return FT_DEVICE_NOT_OPENED;
    d->read_timeout = 0;
    d->lines[LINE_DTR] = d->lines[LINE_RTS] = 1;
    d->lines[LINE_BREAK] = d->lines[IN_TASK_STOPPED] = 0;
    *handle = d;
    return FT_OK;
}

static struct device *checked(void *handle)
{
    struct device *d = handle;
    return (d >= devices && d < devices + MAX_DEVICES && d->fd >= 0) ? d : NULL;
}

uint32_t FT_CreateDeviceInfoList(uint32_t *count) { load_devices(); *count = (uint32_t)device_count; return FT_OK; }

uint32_t FT_GetDeviceInfoList(struct list_node *nodes, uint32_t *count)
{
    load_devices();
    if (*count > (uint32_t)device_count) *count = (uint32_t)device_count;
    for (uint32_t i = 0; i < *count; i++) {
        memset(&nodes[i], 0, sizeof nodes[i]);
        nodes[i].flags = devices[i].fd >= 0 ? PORT_IS_OPEN : 0;
        nodes[i].type = DEVICE_TYPE_232R;
        nodes[i].id = DEVICE_ID;
        nodes[i].location = devices[i].location;
        memcpy(nodes[i].serial, devices[i].serial, sizeof nodes[i].serial);
        memcpy(nodes[i].description, devices[i].description, sizeof nodes[i].description);
        nodes[i].handle = devices[i].fd >= 0 ? &devices[i] : NULL;
    }
    return FT_OK;
}

/* On Linux the D2XX library is the driver: both state the same version. */
uint32_t FT_GetLibraryVersion(uint32_t *version) { *version = VERSION; return FT_OK; }

uint32_t FT_GetDriverVersion(void *handle, uint32_t *version)
{
    if (checked(handle) == NULL) return FT_INVALID_HANDLE;
    *version = VERSION;
    return FT_OK;
}

uint32_t FT_GetDeviceInfo(void *handle, uint32_t *type, uint32_t *id, char *serial, char *description, void *dummy)
{
    struct device *d = checked(handle);
    (void)dummy;
    if (d == NULL) return FT_INVALID_HANDLE;
    *type = DEVICE_TYPE_232R;
    *id = DEVICE_ID;
    memcpy(serial, d->serial, sizeof d->serial);
    memcpy(description, d->description, sizeof d->description);
    return FT_OK;
}

/* The device is driven through D2XX alone: no virtual COM port is assigned. */
uint32_t FT_GetComPortNumber(void *handle, int32_t *port)
{
    if (checked(handle) == NULL) return FT_INVALID_HANDLE;
    *port = -1;
    return FT_OK;
}

uint32_t FT_Open(int index, void **handle)
{
    load_devices();
    if (index < 0 || index >= device_count) return FT_DEVICE_NOT_FOUND;
    return open_device(&devices[index], handle);
}

uint32_t FT_OpenEx(void *argument, uint32_t flags, void **handle)
{
    load_devices();
    for (int i = 0; i < device_count; i++) {
        struct device *d = &devices[i];
        if ((flags == OPEN_BY_SERIAL_NUMBER && strcmp(argument, d->serial) == 0) ||
            (flags == OPEN_BY_DESCRIPTION && strcmp(argument, d->description) == 0) ||
            (flags == OPEN_BY_LOCATION && (uint32_t)(uintptr_t)argument == d->location)) {
            return open_device(d, handle);
        }
    }
    return FT_DEVICE_NOT_FOUND;
}

uint32_t FT_Close(void *handle)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    close(d->fd);
    d->fd = -1;
    return FT_OK;
}

uint32_t FT_Read(void *handle, unsigned char *buffer, uint32_t count, uint32_t *returned)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    /* A zero timeout, or one that does not fit in an int, waits forever as the driver does. */
    long timeout = (d->read_timeout == 0 || d->read_timeout > 0x7fffffff) ? -1 : (long)d->read_timeout;
    long got = d->lines[IN_TASK_STOPPED] ? 0 : link_read(d->fd, buffer, count, timeout);
    if (got < 0) return FT_IO_ERROR;
    *returned = (uint32_t)got;
    return FT_OK;
}

uint32_t FT_Write(void *handle, const unsigned char *buffer, uint32_t count, uint32_t *written)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    if (link_write(d->fd, buffer, count) != 0) return FT_IO_ERROR;
    *written = count;
    return FT_OK;
}

uint32_t FT_GetQueueStatus(void *handle, uint32_t *inQueue)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    *inQueue = d->lines[IN_TASK_STOPPED] ? 0 : link_available(d->fd);
    return FT_OK;
}

uint32_t FT_GetStatus(void *handle, uint32_t *inQueue, uint32_t *outQueue, uint32_t *events)
{
    uint32_t status = FT_GetQueueStatus(handle, inQueue);
    *outQueue = 0;
    *events = 0;
    return status;
}

uint32_t FT_Purge(void *handle, uint32_t mask)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    if (mask & 1) link_discard(d->fd);
    return FT_OK;
}

uint32_t FT_SetTimeouts(void *handle, uint32_t readTimeout, uint32_t writeTimeout)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    (void)writeTimeout;
    d->read_timeout = readTimeout;
    return FT_OK;
}

uint32_t FT_SetLatencyTimer(void *handle, uint8_t timer)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    if (timer < 2) return FT_INVALID_PARAMETER;
    d->latency = timer;
    return FT_OK;
}

uint32_t FT_GetLatencyTimer(void *handle, uint8_t *timer)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    *timer = d->latency;
    return FT_OK;
}

/* Line settings have no meaning on the loopback link: they are checked for a valid handle only. */
uint32_t FT_SetBaudRate(void *handle, uint32_t baudRate) { (void)baudRate; return checked(handle) ? FT_OK : FT_INVALID_HANDLE; }
uint32_t FT_SetDataCharacteristics(void *handle, uint8_t bits, uint8_t stop, uint8_t parity) { (void)bits; (void)stop; (void)parity; return checked(handle) ? FT_OK : FT_INVALID_HANDLE; }
uint32_t FT_SetFlowControl(void *handle, uint16_t flow, uint8_t xon, uint8_t xoff) { (void)flow; (void)xon; (void)xoff; return checked(handle) ? FT_OK : FT_INVALID_HANDLE; }
uint32_t FT_SetChars(void *handle, uint8_t event, uint8_t eventOn, uint8_t error, uint8_t errorOn) { (void)event; (void)eventOn; (void)error; (void)errorOn; return checked(handle) ? FT_OK : FT_INVALID_HANDLE; }
uint32_t FT_SetUSBParameters(void *handle, uint32_t in, uint32_t out) { (void)in; (void)out; return checked(handle) ? FT_OK : FT_INVALID_HANDLE; }

/* The device at the other end answers our RTS with CTS and our DTR with DSR and DCD while the
 * link to it is up. */
uint32_t FT_GetModemStatus(void *handle, uint32_t *status)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    unsigned char peek;
    long got = recv(d->fd, &peek, 1, MSG_PEEK | MSG_DONTWAIT);
    int up = got > 0 || (got < 0 && (errno == EAGAIN || errno == EWOULDBLOCK));
    *status = up ? (d->lines[LINE_RTS] ? MODEM_CTS : 0) | (d->lines[LINE_DTR] ? MODEM_DSR | MODEM_DCD : 0) : 0;
    return FT_OK;
}

static uint32_t set_line(void *handle, int line, int on)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    d->lines[line] = on;
    return FT_OK;
}

uint32_t FT_SetDtr(void *handle) { return set_line(handle, LINE_DTR, 1); }
uint32_t FT_ClrDtr(void *handle) { return set_line(handle, LINE_DTR, 0); }
uint32_t FT_SetRts(void *handle) { return set_line(handle, LINE_RTS, 1); }
uint32_t FT_ClrRts(void *handle) { return set_line(handle, LINE_RTS, 0); }
uint32_t FT_SetBreakOn(void *handle) { return set_line(handle, LINE_BREAK, 1); }
uint32_t FT_SetBreakOff(void *handle) { return set_line(handle, LINE_BREAK, 0); }
uint32_t FT_StopInTask(void *handle) { return set_line(handle, IN_TASK_STOPPED, 1); }
uint32_t FT_RestartInTask(void *handle) { return set_line(handle, IN_TASK_STOPPED, 0); }

/* A reset drops the bytes pending from the device. */
uint32_t FT_ResetDevice(void *handle) { return FT_Purge(handle, 1); }
uint32_t FT_ResetPort(void *handle) { return FT_Purge(handle, 1); }

/* Cycling the port drops the pending bytes with the link and connects to the device anew. */
uint32_t FT_CyclePort(void *handle)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    int fd = link_connect(d->address);
    if (fd < 0) return FT_IO_ERROR;
    close(d->fd);
    d->fd = fd;
    return FT_OK;
}

uint32_t FT_SetEventNotification(void *handle, uint32_t mask, void *event)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    d->event_mask = mask;
    d->event = event;
    return FT_OK;
}

uint32_t FT_SetResetPipeRetryCount(void *handle, uint32_t count)
{
    struct device *d = checked(handle);
    if (d == NULL) return FT_INVALID_HANDLE;
    d->pipe_retries = count;
    return FT_OK;
}
