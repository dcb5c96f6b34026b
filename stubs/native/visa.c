/* Stand-in for the VISA library (visa64.dll, built as libvisa64.dll.so): exports only the vi*
 * functions that Welreto.Visa calls. The resources come from the environment setting
 * VISA_STANDIN_RESOURCES, "NAME=HOST:PORT;..." (e.g. "ASRL3::INSTR=127.0.0.1:5000"); a session
 * on one connects to the device stand-in at HOST:PORT and viRead/viWrite relay bytes unchanged. */
#include <fnmatch.h>
#include <stdint.h>
#include <stdio.h>
#include "standin_link.h"

#define VI_SUCCESS 0
#define VI_ERROR_INV_OBJECT ((int32_t)0xBFFF000E)
#define VI_ERROR_RSRC_NFOUND ((int32_t)0xBFFF0011)
#define VI_ERROR_TMO ((int32_t)0xBFFF0015)
#define VI_ERROR_NSUP_ATTR ((int32_t)0xBFFF001D)
#define VI_ERROR_ALLOC ((int32_t)0xBFFF003C)
#define VI_ERROR_IO ((int32_t)0xBFFF003E)
#define VI_ATTR_TMO_VALUE 0x3FFF001Au
#define VI_ATTR_ASRL_AVAIL_NUM 0x3FFF00ACu
#define VI_TMO_INFINITE 0xFFFFFFFFu
#define VI_READ_BUF 1
#define VI_IO_IN_BUF 16

enum { MAX_RESOURCES = 8, MAX_OBJECTS = 32, KIND_FREE = 0, KIND_MANAGER, KIND_FIND, KIND_SESSION };

struct resource { char name[64]; char address[64]; };
struct object { int kind; uintptr_t owner; int fd; uint32_t timeout; int next_match; char expression[64]; };

static struct resource resources[MAX_RESOURCES];
static int resource_count = -1;
static struct object objects[MAX_OBJECTS];

static void load_resources(void)
{
    if (resource_count >= 0) return;
    resource_count = 0;
    const char *setting = getenv("VISA_STANDIN_RESOURCES");
    char *copy = strdup(setting ? setting : ""), *rest = copy, *entry;
    while ((entry = strsep(&rest, ";")) != NULL && resource_count < MAX_RESOURCES) {
        char *name = strsep(&entry, "=");
        if (entry == NULL) continue;
        snprintf(resources[resource_count].name, sizeof resources[0].name, "%s", name);
        snprintf(resources[resource_count].address, sizeof resources[0].address, "%s", entry);
        resource_count++;
    }
    free(copy);
}

/* Handles are 1-based indexes into objects; a find list or session belongs to its manager. */
static uintptr_t new_object(int kind, uintptr_t owner)
{
    for (int i = 0; i < MAX_OBJECTS; i++) {
        if (objects[i].kind == KIND_FREE) {
            memset(&objects[i], 0, sizeof objects[i]);
            objects[i].kind = kind;
            objects[i].owner = owner;
            objects[i].fd = -1;
            objects[i].timeout = 2000;
            return (uintptr_t)i + 1;
        }
    }
    return 0;
}

static struct object *find_object(uintptr_t handle, int kind)
{
    if (handle == 0 || handle > MAX_OBJECTS || objects[handle - 1].kind != kind) return NULL;
    return &objects[handle - 1];
}

int32_t viOpenDefaultRM(uintptr_t *manager)
{
    load_resources();
    *manager = new_object(KIND_MANAGER, 0);
    return *manager ? VI_SUCCESS : VI_ERROR_ALLOC;
}

/* Finds the next resource that matches the VISA expression, where "?*" stands for any text. */
static int32_t next_match(struct object *list, char *description)
{
    char pattern[64];
    size_t j = 0;
    for (size_t i = 0; list->expression[i] && j < sizeof pattern - 1; i++) {
        if (list->expression[i] == '?' && list->expression[i + 1] == '*') continue;
        pattern[j++] = list->expression[i];
    }
    pattern[j] = 0;
    while (list->next_match < resource_count) {
        struct resource *r = &resources[list->next_match++];
        if (fnmatch(pattern, r->name, 0) == 0) {
            strcpy(description, r->name);
            return VI_SUCCESS;
        }
    }
    return VI_ERROR_RSRC_NFOUND;
}

int32_t viFindRsrc(uintptr_t manager, const char *expression, uintptr_t *list, uint32_t *count, char *description)
{
    if (find_object(manager, KIND_MANAGER) == NULL) return VI_ERROR_INV_OBJECT;
    *list = new_object(KIND_FIND, manager);
    if (*list == 0) return VI_ERROR_ALLOC;
    struct object *found = find_object(*list, KIND_FIND);
    snprintf(found->expression, sizeof found->expression, "%s", expression);
    *count = 0;
    char name[64];
    while (next_match(found, name) == VI_SUCCESS) (*count)++;
    found->next_match = 0;
    return next_match(found, description);
}

int32_t viFindNext(uintptr_t list, char *description)
{
    struct object *found = find_object(list, KIND_FIND);
    return found ? next_match(found, description) : VI_ERROR_INV_OBJECT;
}

int32_t viOpen(uintptr_t manager, const char *name, uint32_t mode, uint32_t timeout, uintptr_t *session)
{
    (void)mode; (void)timeout;
    if (find_object(manager, KIND_MANAGER) == NULL) return VI_ERROR_INV_OBJECT;
    for (int i = 0; i < resource_count; i++) {
        if (strcmp(resources[i].name, name) == 0) {
            int fd = link_connect(resources[i].address);
            if (fd < 0) return VI_ERROR_RSRC_NFOUND;
            *session = new_object(KIND_SESSION, manager);
            if (*session == 0) {
                close(fd);
                return VI_ERROR_ALLOC;
            }
            find_object(*session, KIND_SESSION)->fd = fd;
            return VI_SUCCESS;
        }
    }
    return VI_ERROR_RSRC_NFOUND;
}

int32_t viClose(uintptr_t handle)
{
    if (handle == 0 || handle > MAX_OBJECTS || objects[handle - 1].kind == KIND_FREE) return VI_ERROR_INV_OBJECT;
    if (objects[handle - 1].kind == KIND_MANAGER) {
        for (uintptr_t i = 1; i <= MAX_OBJECTS; i++) {
            if (objects[i - 1].kind != KIND_FREE && objects[i - 1].owner == handle) viClose(i);
        }
    }
    if (objects[handle - 1].fd >= 0) close(objects[handle - 1].fd);
    objects[handle - 1].kind = KIND_FREE;
    return VI_SUCCESS;
}

int32_t viRead(uintptr_t handle, unsigned char *buffer, uint32_t count, uint32_t *returned)
{
    struct object *s = find_object(handle, KIND_SESSION);
    if (s == NULL) return VI_ERROR_INV_OBJECT;
    long got = link_read(s->fd, buffer, count, s->timeout == VI_TMO_INFINITE ? -1 : (long)s->timeout);
    if (got < 0) return VI_ERROR_IO;
    *returned = (uint32_t)got;
    return (uint32_t)got == count ? VI_SUCCESS : VI_ERROR_TMO;
}

int32_t viWrite(uintptr_t handle, const unsigned char *buffer, uint32_t count, uint32_t *written)
{
    struct object *s = find_object(handle, KIND_SESSION);
    if (s == NULL) return VI_ERROR_INV_OBJECT;
    if (link_write(s->fd, buffer, count) != 0) return VI_ERROR_IO;
    *written = count;
    return VI_SUCCESS;
}

/* The serial line attributes have no meaning on the loopback link and are accepted as they are. */
int32_t viSetAttribute(uintptr_t handle, uint32_t attribute, uintptr_t value)
{
    struct object *s = find_object(handle, KIND_SESSION);
    if (s == NULL) return VI_ERROR_INV_OBJECT;
    if (attribute == VI_ATTR_TMO_VALUE) s->timeout = (uint32_t)value;
    return VI_SUCCESS;
}

int32_t viGetAttribute(uintptr_t handle, uint32_t attribute, void *value)
{
    struct object *s = find_object(handle, KIND_SESSION);
    if (s == NULL) return VI_ERROR_INV_OBJECT;
    if (attribute == VI_ATTR_TMO_VALUE) *(uint32_t *)value = s->timeout;
    else if (attribute == VI_ATTR_ASRL_AVAIL_NUM) *(uint32_t *)value = link_available(s->fd);
    else return VI_ERROR_NSUP_ATTR;
    return VI_SUCCESS;
}

int32_t viSetBuf(uintptr_t handle, uint16_t mask, uint32_t size)
{
    (void)mask; (void)size;
    return find_object(handle, KIND_SESSION) ? VI_SUCCESS : VI_ERROR_INV_OBJECT;
}

int32_t viFlush(uintptr_t handle, uint16_t mask)
{
    struct object *s = find_object(handle, KIND_SESSION);
    if (s == NULL) return VI_ERROR_INV_OBJECT;
    if (mask & (VI_READ_BUF | VI_IO_IN_BUF)) link_discard(s->fd);
    return VI_SUCCESS;
}
