/*
 * Stand-in for the native IDDK 2000 SDK (libIddk2000) and a simulated iCAM iris camera.
 * The real SDK and camera are not on these machines: this library plays both so that every
 * call of Iddk2000APIs runs end to end. It holds no vendor CA: certificates are PEM text
 * made from the device, not real X.509, and its encryption is a plain keystream.
 *
 * Settings, read from the environment:
 *   IDDK2000_DEVICES  comma-separated descriptions of the attached cameras (default: one camera)
 *   IDDK2000_EYE      binary PGM (P5, 8-bit) that the camera sees, read at each StartCapture
 *                     (default eye.pgm); a missing file means no eye in front of the camera
 * The committed gallery is kept in iddk2000-gallery<N>.bin in the working directory (the camera's flash).
 */
#include <math.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define W 640                       /* sensor size */
#define H 480
#define CELL 8                      /* template cell size: 80 x 60 cells, a bit each */
#define CODE (W / CELL * (H / CELL) / 8)
#define TPL (5 + CODE)              /* template: magic, eye, bit code */
#define SLOTS 8                     /* gallery slots, one template per ID */
#define MAXDEV 8
#define QMIN 20                     /* quality score and usable area of a qualified frame */
#define MATCH 0.25f                 /* distance under which two templates are the same eye */

enum { OK = 0, DeviceNotFound = 0x2, DeviceNotOpen = 0x4, DeviceAlreadyOpen = 0x5, UnsupportedImageFormat = 0xB,
       InvalidHandle = 0xE, InvalidParameter = 0xF, AuthenFailed = 0x10, NotEnoughBuffer = 0x11, UnsupportedCommand = 0x14,
       DEV_FunctionDisabled = 0x1009, DEV_Locked = 0x100A, SEC_BadLen = 0x2004, SEC_BadData = 0x2005, SEC_BadKey = 0x2007,
       SEC_PrivilegeRestricted = 0x2010, SE_NotInit = 0x3001, SE_NoFrameAvailable = 0x3005, SE_NoQualifiedFrame = 0x3006,
       GAL_Full = 0x4004, GAL_IdNotExist = 0x4005, GAL_IdSlotFull = 0x4008, GAL_EnrollDuplicated = 0x4009, TPL_Corrupted = 0x5002 };
enum { Idle, Capturing, Complete, Abort };                  /* IddkCaptureStatus */
enum { AutoCapture = 1 };                                   /* IddkCaptureOperationMode */
enum { MonoRaw = 2, K2 = 2 };                               /* IddkImageFormat, IddkImageKind */
enum { Admin, SuperUser, User };                            /* IddkSystemRole */
enum { INIT = 1, UNLOCKED = 2, PRIVILEGED = 4 };            /* what a call needs of the device */

#pragma pack(push, 1)
typedef struct { int commStd; unsigned char enableLog; int uartBaudrate; int uartFlowControl; unsigned char resetOnOpenDevice; } Config;
typedef struct { int size; unsigned char *data; } Buffer;
typedef struct { unsigned char kind, format; int width, height; unsigned char *data; int len; } Image;
typedef struct { int enableStream; } DeviceConfig;
typedef struct { char serialNumber[32]; } DeviceInfo;
typedef struct { int totalScore, usableArea; } Quality;
typedef struct { char id[32]; float distance; } Match;
typedef struct { int eye; } TemplateInfo;
#pragma pack(pop)

typedef struct { char id[32]; int role; unsigned char tpl[TPL]; } Enrollee;
typedef struct { int n; Enrollee e[SLOTS]; } Gallery;
typedef struct {                    /* what lasts while the device is open */
    int open, init, locked, login;  /* login: role + 1 of the logged-in enrollee */
    DeviceConfig cfg;
    int status, frames, wanted, mode, eye, best, result;
    Quality q;
    unsigned char scene[W * H], tpl[TPL];
    Gallery work;                   /* committed gallery and pending changes */
} Session;
typedef struct {
    char desc[64];
    int certGen, custCert, nvLen;
    uint32_t password;
    unsigned char nv[256];
    Gallery committed;
    Session s;
    /* what the last call returned */
    unsigned char *out;
    Image img;
    Buffer buf;
    Match match[SLOTS];
    char *ids[SLOTS];
} Dev;

static Config cfg;
static Dev devs[MAXDEV];
static int ndev = -1;
static char *descs[MAXDEV];
static const unsigned char MAGIC[4] = { 'I', 'D', 'T', '1' };

static void say(const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    if (cfg.enableLog) { fputs("iddk2000 stand-in: ", stderr); vfprintf(stderr, fmt, ap); fputc('\n', stderr); }
    va_end(ap);
}

static uint32_t fnv(uint32_t s, const void *p, int n)
{
    for (int i = 0; i < n; i++) s = (s ^ ((const unsigned char *)p)[i]) * 16777619u;
    return s;
}

/* The committed gallery, kept in the working directory as the camera's flash memory. */
static void flash(Dev *d, const char *mode)
{
    char name[32];
    snprintf(name, sizeof name, "iddk2000-gallery%d.bin", (int)(d - devs));
    FILE *f = fopen(name, mode);
    if (f && *mode == 'r' && (fread(&d->committed, sizeof d->committed, 1, f) != 1 || d->committed.n > SLOTS)) d->committed.n = 0;
    if (f && *mode == 'w') fwrite(&d->committed, sizeof d->committed, 1, f);
    if (f) fclose(f);
}

static void scan(void)
{
    if (ndev >= 0) return;
    char list[1024], *save = NULL;
    snprintf(list, sizeof list, "%s", getenv("IDDK2000_DEVICES") ? getenv("IDDK2000_DEVICES") : "iCAM stand-in");
    ndev = 0;
    for (char *t = strtok_r(list, ",", &save); t && ndev < MAXDEV; t = strtok_r(NULL, ",", &save)) {
        snprintf(devs[ndev].desc, 32, "%s", t);
        descs[ndev] = devs[ndev].desc;
        flash(&devs[ndev++], "rb");
    }
}

static int get(void *h, int need, Dev **pd)
{
    Dev *d = NULL;
    for (int i = 0; i < MAXDEV; i++) if (h == &devs[i]) d = &devs[i];
    if (!d) return InvalidHandle;
    if (!d->s.open) return DeviceNotOpen;
    if ((need & UNLOCKED) && d->s.locked) return DEV_Locked;
    if ((need & PRIVILEGED) && d->s.login == User + 1) return SEC_PrivilegeRestricted;
    if ((need & INIT) && !d->s.init) return SE_NotInit;
    *pd = d;
    return OK;
}
#define GET(need) Dev *d; int r = get(h, need, &d); if (r) return r

static unsigned char *output(Dev *d, int n, Buffer *b)
{
    d->out = realloc(d->out, n);
    b->size = n;
    return b->data = d->out;
}

/* The scene: the PGM that IDDK2000_EYE names, cropped or padded to the sensor; black if none. */
static void look(Dev *d)
{
    const char *path = getenv("IDDK2000_EYE") ? getenv("IDDK2000_EYE") : "eye.pgm";
    FILE *f = fopen(path, "rb");
    int w = 0, h = 0, max = 0;
    memset(d->s.scene, 0, sizeof d->s.scene);
    if (f && fscanf(f, "P5 %d %d %d", &w, &h, &max) == 3 && fgetc(f) != EOF && w > 0 && max < 256) {
        unsigned char *row = malloc(w);
        for (int y = 0; y < h && y < H && fread(row, 1, w, f) == (size_t)w; y++) memcpy(d->s.scene + y * W, row, w < W ? w : W);
        free(row);
    }
    if (f) fclose(f);
}

static void quality(const unsigned char *p, Quality *q)
{
    double sum = 0, sq = 0;
    int usable = 0;
    for (int i = 0; i < W * H; i++) { sum += p[i]; sq += p[i] * p[i]; usable += p[i] >= 16 && p[i] < 240; }
    double mean = sum / (W * H), sd = sq / (W * H) - mean * mean;
    sd = sd > 0 ? sqrt(sd) : 0;
    q->totalScore = sd >= 64 ? 100 : (int)(sd * 100 / 64);
    q->usableArea = usable * 100 / (W * H);
}

/* A template: magic, eye, and a bit for each cell, set where the cell is brighter than the next one in its row. */
static void makeTemplate(const unsigned char *p, int eye, unsigned char *t)
{
    long cell[CODE * 8] = { 0 };
    memset(t, 0, TPL);
    memcpy(t, MAGIC, 4);
    t[4] = eye;
    for (int i = 0; i < W * H; i++) cell[i / W / CELL * (W / CELL) + i % W / CELL] += p[i];
    for (int c = 0; c < CODE * 8; c++) if (cell[c] > cell[c - c % (W / CELL) + (c + 1) % (W / CELL)]) t[5 + c / 8] |= 1 << c % 8;
}

static int isTemplate(const Buffer *b)
{
    return b && b->data && b->size == TPL && !memcmp(b->data, MAGIC, 4);
}

static float distance(const unsigned char *a, const unsigned char *b)
{
    int bits = 0;
    for (int i = 5; i < TPL; i++) bits += __builtin_popcount(a[i] ^ b[i]);
    return (float)bits / (CODE * 8);
}

static int operate(Dev *d)
{
    d->s.result = d->s.best >= 0;
    if (d->s.result) makeTemplate(d->s.scene, d->s.eye, d->s.tpl);
    return d->s.result ? OK : SE_NoQualifiedFrame;
}

/* One frame of the scene, while capturing. */
static void takeFrame(Dev *d)
{
    if (d->s.status != Capturing) return;
    quality(d->s.scene, &d->s.q);
    if (d->s.q.totalScore >= QMIN && d->s.q.usableArea >= QMIN && d->s.q.totalScore > d->s.best) d->s.best = d->s.q.totalScore;
    if (++d->s.frames < d->s.wanted) return;
    d->s.status = Complete;
    if (d->s.mode == AutoCapture) operate(d);
}

static Enrollee *find(Gallery *g, const char *id)
{
    for (int i = 0; id && i < g->n; i++) if (!strcmp(g->e[i].id, id)) return &g->e[i];
    return NULL;
}

static int add(Gallery *g, const char *id, const unsigned char *tpl, int role)
{
    if (!id || !*id || strlen(id) > 31) return InvalidParameter;
    if (find(g, id)) return GAL_IdSlotFull;
    if (g->n == SLOTS) return GAL_Full;
    Enrollee *e = &g->e[g->n++];
    snprintf(e->id, sizeof e->id, "%s", id);
    e->role = role;
    memcpy(e->tpl, tpl, TPL);
    return OK;
}

static void removeEnrollee(Gallery *g, Enrollee *e)
{
    memmove(e, e + 1, (char *)(g->e + g->n--) - (char *)(e + 1));
}

/* IDs of the enrollees (admins only if asked), and the slot counts. */
static int list(Dev *d, int admins, char ***ids, int *n, int *used, int *max)
{
    *n = 0;
    for (int i = 0; i < d->s.work.n; i++)
        if (!admins || d->s.work.e[i].role == Admin) d->ids[(*n)++] = d->s.work.e[i].id;
    *ids = d->ids;
    *used = *n;
    *max = SLOTS;
    return OK;
}

/* Keystream from the nonvolatile info and the caller's volatile info. */
static void crypt(Dev *d, const unsigned char *v, int vlen, const unsigned char *in, unsigned char *out, int n)
{
    uint32_t s = fnv(fnv(2166136261u, d->nv, d->nvLen), v, vlen) | 1;
    for (int i = 0; i < n; i++) { s ^= s << 13; s ^= s >> 17; s ^= s << 5; out[i] = in[i] ^ (s >> 8); }
}

/* An encrypted buffer: length of the volatile info, the volatile info, the encrypted data. */
static int seal(Dev *d, const Buffer *v, const unsigned char *in, int n, Buffer *b)
{
    int vlen = v ? v->size : 0;
    if (!d->custCert) return SEC_BadKey;
    unsigned char *p = output(d, 4 + vlen + n, b);
    memcpy(p, &vlen, 4);
    if (vlen) memcpy(p + 4, v->data, vlen);
    crypt(d, p + 4, vlen, in, p + 4 + vlen, n);
    return OK;
}

static int unsealTemplate(Dev *d, const Buffer *b, unsigned char *tpl)
{
    int vlen = -1;
    if (!d->custCert) return SEC_BadKey;
    if (b && b->data && b->size >= 4) memcpy(&vlen, b->data, 4);
    if (vlen < 0 || vlen > b->size - 4) return SEC_BadData;
    if (b->size - 4 - vlen != TPL) return TPL_Corrupted;
    crypt(d, b->data + 4, vlen, b->data + 4 + vlen, tpl, TPL);
    return memcmp(tpl, MAGIC, 4) ? TPL_Corrupted : OK;
}

static void isoImage(Dev *d, int revision, unsigned char *p)
{
    unsigned char header[6] = { revision, d->s.eye, W >> 8, W & 255, H >> 8, H & 255 };
    memcpy(p, header, 6);
    memcpy(p + 6, d->s.scene, W * H);
}

static void pem(Dev *d, char *text)
{
    static const char *b64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    unsigned char body[192];
    int n = snprintf((char *)body, sizeof body - 2, "CN=%s, SN=%08X, generation %d", d->desc, fnv(2166136261u, d->desc, strlen(d->desc)), d->certGen);
    char *p = text + sprintf(text, "-----BEGIN CERTIFICATE-----\n");
    memset(body + n, 0, 2);
    for (int i = 0; i < n; i += 3) {
        uint32_t v = body[i] << 16 | body[i + 1] << 8 | body[i + 2];
        for (int k = 0; k < 4; k++) *p++ = i + k <= n ? b64[v >> (18 - 6 * k) & 63] : '=';
    }
    sprintf(p, "\n-----END CERTIFICATE-----\n");
}

/* Miscellaneous */

uint32_t Iddk_GetSdkVersion(void) { return 0x03030000; }

int Iddk_GetSdkDescription(char *text, int *size)
{
    const char *desc = "IDDK 2000 SDK stand-in with a simulated iCAM camera";
    int n = strlen(desc) + 1;
    if (!text || !size) return InvalidParameter;
    if (*size < n) { *size = n; return NotEnoughBuffer; }
    memcpy(text, desc, n);
    *size = n - 1;
    return OK;
}

int Iddk_GetSdkConfig(Config *c) { *c = cfg; return OK; }
int Iddk_SetSdkConfig(const Config *c) { cfg = *c; return OK; }

int Iddk_ScanDevices(char ***list, int *n)
{
    scan();
    *list = descs;
    *n = ndev;
    return OK;
}

/* Devices */

int Iddk_OpenDevice(const char *desc, void **h)
{
    scan();
    for (int i = 0; i < ndev; i++) {
        Dev *d = &devs[i];
        if (!desc || strcmp(desc, d->desc)) continue;
        if (d->s.open) return DeviceAlreadyOpen;
        memset(&d->s, 0, sizeof d->s);
        d->s.open = d->s.cfg.enableStream = 1;
        d->s.best = -1;
        d->s.work = d->committed;
        *h = d;
        return OK;
    }
    return DeviceNotFound;
}

int Iddk_CloseDevice(void *h) { GET(0); d->s.open = 0; return OK; }

int Iddk_GetDeviceInfo(void *h, DeviceInfo *info)
{
    GET(0);
    snprintf(info->serialNumber, sizeof info->serialNumber, "%08X", fnv(2166136261u, d->desc, strlen(d->desc)));
    return OK;
}

int Iddk_GetDeviceConfig(void *h, DeviceConfig *c) { GET(0); *c = d->s.cfg; return OK; }
int Iddk_SetDeviceConfig(void *h, const DeviceConfig *c) { GET(0); d->s.cfg = *c; return OK; }

/* Capture */

int Iddk_InitCamera(void *h, int *width, int *height)
{
    GET(UNLOCKED);
    d->s.init = 1;
    *width = W;
    *height = H;
    return OK;
}

int Iddk_DeinitCamera(void *h) { GET(0); d->s.init = 0; d->s.status = Idle; return OK; }

int Iddk_StartCapture(void *h, int captureMode, int frames, int qualityMode, int operationMode, int eye, int autoLeds, void *proc, void *param)
{
    GET(INIT | UNLOCKED);
    if (frames <= 0) return InvalidParameter;
    look(d);
    d->s.status = Capturing;
    d->s.frames = d->s.result = 0;
    d->s.best = -1;
    d->s.wanted = frames;
    d->s.mode = operationMode;
    d->s.eye = eye;
    return OK;
}

int Iddk_StopCapture(void *h)
{
    GET(INIT);
    if (d->s.status == Capturing) d->s.status = Abort;
    return OK;
}

int Iddk_ClearCapture(void *h, int eye)
{
    GET(INIT);
    if (eye == d->s.eye) { d->s.result = 0; d->s.best = -1; }
    return OK;
}

int Iddk_OperateCapture(void *h) { GET(INIT | UNLOCKED); return operate(d); }

int Iddk_GetCaptureStatus(void *h, int *status)
{
    GET(INIT);
    takeFrame(d);
    *status = d->s.status;
    return OK;
}

int Iddk_GetStreamImage(void *h, Image **images, int *n, int *status)
{
    GET(INIT);
    if (!d->s.cfg.enableStream) return DEV_FunctionDisabled;
    *status = d->s.status;
    if (d->s.status != Capturing) return SE_NoFrameAvailable;
    takeFrame(d);
    d->img = (Image){ K2, MonoRaw, W, H, d->s.scene, W * H };
    *images = &d->img;
    *n = 1;
    *status = d->s.status;
    return OK;
}

int Iddk_GetResultImage(void *h, int kind, int format, unsigned char compression, Image **images, int *n)
{
    GET(0);
    if (format != MonoRaw) return UnsupportedImageFormat;
    if (!d->s.result) return SE_NoQualifiedFrame;
    d->img = (Image){ kind, format, W, H, d->s.scene, W * H };
    *images = &d->img;
    *n = 1;
    return OK;
}

int Iddk_GetResultQuality(void *h, Quality **q, int *n)
{
    GET(0);
    if (!d->s.result) return SE_NoQualifiedFrame;
    *q = &d->s.q;
    *n = 1;
    return OK;
}

int Iddk_GetImageData(const Image *in, Image *out)
{
    if (!in || !in->data || !out) return InvalidParameter;
    if (in->format != MonoRaw) return UnsupportedImageFormat;
    unsigned char *data = out->data;
    *out = *in;
    out->data = data;
    if (data) memcpy(data, in->data, in->len);
    return OK;
}

int Iddk_GetResultIsoImage(void *h, int revision, int format, int kind, unsigned char compression, int eye, Buffer *iso)
{
    GET(0);
    if (format != MonoRaw) return UnsupportedImageFormat;
    if (!d->s.result) return SE_NoQualifiedFrame;
    isoImage(d, revision, output(d, 6 + W * H, iso));
    return OK;
}

int Iddk_GetResultTemplate(void *h, Buffer *t)
{
    GET(0);
    if (!d->s.result) return SE_NoQualifiedFrame;
    *t = (Buffer){ TPL, d->s.tpl };
    return OK;
}

int Iddk_GetTemplateInfo(void *h, const Buffer *t, TemplateInfo *info)
{
    GET(0);
    if (!isTemplate(t)) return TPL_Corrupted;
    info->eye = t->data[4];
    return OK;
}

/* Gallery */

int Iddk_LoadGallery(void *h, char ***ids, int *n, int *used, int *max)
{
    GET(UNLOCKED);
    d->s.work = d->committed;
    return list(d, 0, ids, n, used, max);
}

int Iddk_GetGalleryInfo(void *h, char ***ids, int *n, int *used, int *max) { GET(UNLOCKED); return list(d, 0, ids, n, used, max); }

int Iddk_EnrollTemplate(void *h, const char *id, const Buffer *t)
{
    GET(UNLOCKED);
    return isTemplate(t) ? add(&d->s.work, id, t->data, User) : TPL_Corrupted;
}

int Iddk_EnrollCapture(void *h, const char *id)
{
    GET(UNLOCKED);
    if (!d->s.result) return SE_NoQualifiedFrame;
    for (int i = 0; i < d->s.work.n; i++)
        if (strcmp(d->s.work.e[i].id, id) && distance(d->s.work.e[i].tpl, d->s.tpl) <= MATCH) return GAL_EnrollDuplicated;
    return add(&d->s.work, id, d->s.tpl, User);
}

int Iddk_UnenrollTemplate(void *h, const char *id)
{
    GET(UNLOCKED);
    Enrollee *e = find(&d->s.work, id);
    if (!id) d->s.work.n = 0;
    else if (e) removeEnrollee(&d->s.work, e);
    else return GAL_IdNotExist;
    return OK;
}

int Iddk_CommitGallery(void *h) { GET(UNLOCKED); d->committed = d->s.work; flash(d, "wb"); return OK; }

int Iddk_GetEnrolleeInfo(void *h, const char *id, TemplateInfo *info)
{
    GET(UNLOCKED);
    Enrollee *e = find(&d->s.work, id);
    if (!e) return GAL_IdNotExist;
    info->eye = e->tpl[4];
    return OK;
}

int Iddk_GetEnrolleeTemplate(void *h, const char *id, Buffer *t)
{
    GET(UNLOCKED);
    Enrollee *e = find(&d->s.work, id);
    if (!e) return GAL_IdNotExist;
    *t = (Buffer){ TPL, e->tpl };
    return OK;
}

/* Comparison */

int Iddk_Compare11(void *h, const char *id, float *dist)
{
    GET(UNLOCKED);
    Enrollee *e = find(&d->s.work, id);
    if (!d->s.result) return SE_NoQualifiedFrame;
    if (!e) return GAL_IdNotExist;
    *dist = distance(e->tpl, d->s.tpl);
    return OK;
}

int Iddk_Compare11WithTemplate(void *h, const Buffer *t, float *dist)
{
    GET(UNLOCKED);
    if (!d->s.result) return SE_NoQualifiedFrame;
    if (!isTemplate(t)) return TPL_Corrupted;
    *dist = distance(t->data, d->s.tpl);
    return OK;
}

static int byDistance(const void *a, const void *b)
{
    float x = ((const Match *)a)->distance, y = ((const Match *)b)->distance;
    return (x > y) - (x < y);
}

int Iddk_Compare1N(void *h, float maxDistance, Match **results, int *n)
{
    GET(UNLOCKED);
    if (!d->s.result) return SE_NoQualifiedFrame;
    *n = 0;
    for (int i = 0; i < d->s.work.n; i++) {
        float dist = distance(d->s.work.e[i].tpl, d->s.tpl);
        if (dist <= maxDistance) { memcpy(d->match[*n].id, d->s.work.e[i].id, 32); d->match[(*n)++].distance = dist; }
    }
    qsort(d->match, *n, sizeof(Match), byDistance);
    *results = d->match;
    return OK;
}

/* Certificates and encryption */

int Iddk_UpdateCustomerCertificate(void *h, const Buffer *cert)
{
    GET(0);
    char *text = cert && cert->data ? strndup((const char *)cert->data, cert->size) : NULL;
    int pemText = text && !strncmp(text, "-----BEGIN CERTIFICATE-----", 27) && strstr(text, "-----END CERTIFICATE-----");
    free(text);
    if (!pemText) return SEC_BadData;
    d->custCert = 1;
    return OK;
}

int Iddk_GetCameraCertificate(void *h, Buffer *cert)
{
    GET(0);
    char *text = (char *)output(d, 512, cert);
    pem(d, text);
    cert->size = strlen(text);
    return OK;
}

/* The first argument is not used (deprecated). */
int Iddk_UpdateCameraCertificate(void *h, const Buffer *pfx, const Buffer *password)
{
    GET(0);
    if (!password || !password->data || password->size <= 0) return InvalidParameter;
    d->password = fnv(2166136261u, password->data, password->size);
    return OK;
}

int Iddk_UpdateNonvolatileInfo(void *h, const Buffer *nv)
{
    GET(0);
    if (nv && nv->size > (int)sizeof d->nv) return SEC_BadLen;
    d->nvLen = nv ? nv->size : 0;
    if (d->nvLen) memcpy(d->nv, nv->data, d->nvLen);
    return OK;
}

int Iddk_GetEncryptedResultImage(void *h, int kind, int format, unsigned char compression, const Buffer *v, Buffer **images, int *n)
{
    GET(0);
    if (format != MonoRaw) return UnsupportedImageFormat;
    if (!d->s.result) return SE_NoQualifiedFrame;
    *images = &d->buf;
    *n = 1;
    return seal(d, v, d->s.scene, W * H, &d->buf);
}

int Iddk_GetEncryptedResultIsoImage(void *h, int revision, int format, int kind, unsigned char compression, int eye, const Buffer *v, Buffer *iso)
{
    GET(0);
    unsigned char *plain = malloc(6 + W * H);
    if (format != MonoRaw) r = UnsupportedImageFormat;
    else if (!d->s.result) r = SE_NoQualifiedFrame;
    else { isoImage(d, revision, plain); r = seal(d, v, plain, 6 + W * H, iso); }
    free(plain);
    return r;
}

int Iddk_GetEncryptedResultTemplate(void *h, const Buffer *v, Buffer *t)
{
    GET(0);
    return d->s.result ? seal(d, v, d->s.tpl, TPL, t) : SE_NoQualifiedFrame;
}

int Iddk_EnrollEncryptedTemplate(void *h, const char *id, const Buffer *t)
{
    GET(UNLOCKED);
    unsigned char tpl[TPL];
    r = unsealTemplate(d, t, tpl);
    return r ? r : add(&d->s.work, id, tpl, User);
}

int Iddk_GetEncryptedEnrolleeTemplate(void *h, const Buffer *v, const char *id, Buffer *t)
{
    GET(UNLOCKED);
    Enrollee *e = find(&d->s.work, id);
    return e ? seal(d, v, e->tpl, TPL, t) : GAL_IdNotExist;
}

int Iddk_Compare11WithEncryptedTemplate(void *h, const Buffer *t, float *dist)
{
    GET(UNLOCKED);
    unsigned char tpl[TPL];
    if (!d->s.result) return SE_NoQualifiedFrame;
    if ((r = unsealTemplate(d, t, tpl))) return r;
    *dist = distance(tpl, d->s.tpl);
    return OK;
}

/* LEDs, admin, lock, sleep, recovery */

int Iddk_ControlLed(void *h, int led, unsigned char on, uint32_t duration)
{
    GET(0);
    if (led < 1 || led > 2) return InvalidParameter;
    say("LED %d %s, duration %u ms", led, on ? "on" : "off", duration);
    return OK;
}

int Iddk_ControlBlinkingLed(void *h, int led, unsigned char on, uint32_t halfCycle, uint32_t duration)
{
    GET(0);
    if (led < 1 || led > 2) return InvalidParameter;
    say("LED %d blinking %s, half cycle %u ms, duration %u ms", led, on ? "on" : "off", halfCycle, duration);
    return OK;
}

int Iddk_EnrollAsAdmin(void *h, const char *id)
{
    GET(UNLOCKED | PRIVILEGED);
    return d->s.result ? add(&d->s.work, id, d->s.tpl, Admin) : SE_NoQualifiedFrame;
}

int Iddk_UnenrollAdmin(void *h, const char *id)
{
    GET(UNLOCKED | PRIVILEGED);
    Enrollee *e = find(&d->s.work, id);
    if (!e || e->role != Admin) return GAL_IdNotExist;
    removeEnrollee(&d->s.work, e);
    return OK;
}

int Iddk_SetUserRole(void *h, const char *id, int role)
{
    GET(UNLOCKED | PRIVILEGED);
    Enrollee *e = find(&d->s.work, id);
    if (!e) return GAL_IdNotExist;
    e->role = role;
    return OK;
}

int Iddk_Login(void *h, const char *id, int role)
{
    GET(0);
    Enrollee *e = find(&d->s.work, id);
    if (!e || e->role != role || !d->s.result || distance(e->tpl, d->s.tpl) > MATCH) return AuthenFailed;
    d->s.login = role + 1;
    return OK;
}

int Iddk_Logout(void *h) { GET(0); d->s.login = 0; return OK; }

int Iddk_GetAdminGalleryInfo(void *h, char ***ids, int *n, int *used, int *max) { GET(UNLOCKED); return list(d, 1, ids, n, used, max); }

int Iddk_LockDevice(void *h) { GET(PRIVILEGED); d->s.locked = 1; return OK; }
int Iddk_UnlockDevice(void *h) { GET(0); d->s.locked = 0; return OK; }

int Iddk_ResetCertificates(void *h, unsigned char deleteCustCert, unsigned char regenCamCert)
{
    GET(PRIVILEGED);
    if (deleteCustCert) d->custCert = 0;
    if (regenCamCert) d->certGen++;
    return OK;
}

int Iddk_SleepDevice(void *h, int code, uint32_t arg)
{
    GET(0);
    if (code == 4) return UnsupportedCommand;    /* DeepSleep is not supported */
    if (code != 1 && code != 2) return InvalidParameter;
    say("%s, argument %u", code == 1 ? "standby" : "sleep", arg);
    return OK;
}

int Iddk_Recovery(void *h, int code)
{
    GET(0);
    if (code == 1) { d->s.status = d->s.status == Capturing ? Abort : Idle; d->s.result = 0; d->s.best = -1; }
    else if (code == 2) d->s.work = d->committed;
    else return InvalidParameter;
    return OK;
}
