/*
 * Stand-in for the LiveTouch scanner's native SDK MelteVia.dll (built as libMelteVia.so); not the
 * maker's code. One simulated scanner kept in memory: errors, scanner list, open/close, images, scan
 * modes, preview and scans (images and evaluations computed from the fingers asked for), brightness.
 */
#include "standin.h"
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define SERIAL "LTQ-SIM-0001"
#define IMG_W 640
#define IMG_H 480
#define FRAME_US 50000
#define MAX_FINGERS 12
#define ROLLED 18	/* first rolled ScanMode */
#define NMODES 28
#define NFIQ2_OFF 2	/* ImageContentAnalysis */
#define ATTACK_OFF 1

typedef void (*preview_fn)(void *ctx, int image, int feedback);
typedef void (*scan_fn)(void *ctx, int image, int feedback, int evaluation);

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static bool initialized;
static int next_id = 1;	/* handles of scanners, images and evaluations */

/* The scanner: handle 0 when closed; `run` changes whenever the running preview/scan is stopped. */
static struct {
	int handle, brightness, run;
	bool busy, has_thread;
	pthread_t thread;
	preview_fn preview; void *preview_ctx;
	scan_fn scan; void *scan_ctx;
} sc;

static __thread struct { int type, code; char msg[TL_MAX_STRING_SIZE + 1]; } last;

bool tl_fail(enum tl_error_type type, const char *message)
{
	last.type = type;
	last.code = type ? 1000 + type : 0;
	snprintf(last.msg, sizeof last.msg, "%s", message);
	return false;
}

TL_API void TL_GetLastError(int *type, char *message, int *code)
{
	*type = last.type;
	*code = last.code;
	strcpy(message, last.msg);
}

tl_list *tl_list_new(size_t count)
{
	tl_list *l = malloc(sizeof *l);
	l->count = count;
	l->items = calloc(count ? count : 1, sizeof(void *));
	return l;
}

void tl_list_free(tl_list *list)
{
	if (!list)
		return;
	for (intptr_t i = 0; i < list->count; i++)
		free(list->items[i]);
	free(list->items);
	free(list);
}

struct job { void (*fn)(void *); void *arg; };

static void *job_main(void *p)
{
	struct job j = *(struct job *)p;
	free(p);
	j.fn(j.arg);
	return NULL;
}

void tl_async(void (*fn)(void *), void *arg)
{
	struct job *j = malloc(sizeof *j);
	pthread_t t;
	j->fn = fn;
	j->arg = arg;
	if (pthread_create(&t, NULL, job_main, j) == 0)
		pthread_detach(t);
	else
		free(j);
}

/* Locks mu when `s` is the open scanner's handle; otherwise fails with INVALID_HANDLE. */
static bool lock_scanner(int s)
{
	pthread_mutex_lock(&mu);
	if (s && s == sc.handle)
		return true;
	pthread_mutex_unlock(&mu);
	return tl_fail(TL_INVALID_HANDLE, "Invalid scanner handle");
}

bool tl_scanner_valid(int scanner)
{
	return lock_scanner(scanner) && !pthread_mutex_unlock(&mu);
}

/* ---- Images ---- */

static struct img { int id, format, width, height; unsigned char *data; } imgs[TL_MAX_HANDLES];

int tl_image_new(enum tl_image_format format, int width, int height, unsigned char *data)
{
	pthread_mutex_lock(&mu);
	for (int i = 0; i < TL_MAX_HANDLES; i++)
		if (!imgs[i].id) {
			imgs[i] = (struct img){ next_id++, format, width, height, data };
			pthread_mutex_unlock(&mu);
			return imgs[i].id;
		}
	pthread_mutex_unlock(&mu);
	free(data);
	tl_fail(TL_IO_ERROR, "Too many images not released");
	return 0;
}

/* Copies the image `id` into *m; `release` also frees it. */
static bool img_get(int id, struct img *m, bool release)
{
	pthread_mutex_lock(&mu);
	for (int i = 0; i < TL_MAX_HANDLES; i++)
		if (id && imgs[i].id == id) {
			*m = imgs[i];
			if (release) {
				free(imgs[i].data);
				imgs[i].id = 0;
			}
			pthread_mutex_unlock(&mu);
			return true;
		}
	pthread_mutex_unlock(&mu);
	return tl_fail(TL_INVALID_HANDLE, "Invalid image handle");
}

TL_API bool TL_Image_GetWidth(int image, int *v) { struct img m; return img_get(image, &m, false) && (*v = m.width, true); }
TL_API bool TL_Image_GetHeight(int image, int *v) { struct img m; return img_get(image, &m, false) && (*v = m.height, true); }
TL_API bool TL_Image_GetFormat(int image, int *v) { struct img m; return img_get(image, &m, false) && (*v = m.format, true); }
TL_API bool TL_Image_GetData(int image, unsigned char **v) { struct img m; return img_get(image, &m, false) && (*v = m.data, true); }
TL_API bool TL_Image_Release(int image) { struct img m; return img_get(image, &m, true); }
TL_API bool TL_GrayscaleImage_GetWidth(int image, int *v) { return TL_Image_GetWidth(image, v); }
TL_API bool TL_GrayscaleImage_GetHeight(int image, int *v) { return TL_Image_GetHeight(image, v); }
TL_API bool TL_GrayscaleImage_GetData(int image, unsigned char **v) { return TL_Image_GetData(image, v); }
TL_API bool TL_GrayscaleImage_Release(int image) { return TL_Image_Release(image); }

/* ---- SDK and scanner list ---- */

TL_API bool TL_Initialize(void)
{
	pthread_mutex_lock(&mu);
	initialized = true;
	pthread_mutex_unlock(&mu);
	return true;
}

static bool known(const char *serial)
{
	if (!initialized)
		return tl_fail(TL_INVALID_STATE, "TL_Initialize has not been called");
	return (serial && !strcmp(serial, SERIAL)) || tl_fail(TL_INVALID_ARGUMENT, "No scanner with this serial number is attached");
}

TL_API bool TL_GetScannerList(tl_list **list)
{
	if (!initialized)
		return tl_fail(TL_INVALID_STATE, "TL_Initialize has not been called");
	*list = tl_list_new(1);
	(*list)->items[0] = strdup(SERIAL);
	return true;
}

TL_API bool TL_FreeScannerList(tl_list *list)
{
	tl_list_free(list);
	return true;
}

TL_API bool TL_GetScannerType(const char *serial, int *type)
{
	return known(serial) && (*type = 150, true);
}

TL_API bool TL_GetScannerTypeInformation(int type, char *name, char *ident)
{
	if (type != 150 && type != 170)
		return tl_fail(TL_INVALID_ARGUMENT, "Unknown scanner type");
	strcpy(name, type == 150 ? "LiveTouch Quattro" : "LiveTouch Quattro Compact");
	strcpy(ident, type == 150 ? "LTQ" : "LTQC");
	return true;
}

TL_API bool TL_OpenScanner(int *handle, const char *serial)
{
	if (!known(serial))
		return false;
	pthread_mutex_lock(&mu);
	bool open = sc.handle != 0;
	if (!open) {
		sc.handle = *handle = next_id++;
		sc.brightness = 50;
		sc.preview = NULL;
		sc.scan = NULL;
	}
	pthread_mutex_unlock(&mu);
	return !open || tl_fail(TL_INVALID_STATE, "The scanner is already open");
}

/* Stops the running preview/scan; mu held. True when *t must then be reaped, unlocked. */
static bool stop_run(pthread_t *t)
{
	bool had = sc.has_thread;
	sc.run++;
	sc.busy = sc.has_thread = false;
	*t = sc.thread;
	return had;
}

/* Waits for a stand-in thread to end, unless it is the caller (a call from inside a callback). */
static void reap(pthread_t t)
{
	if (pthread_equal(t, pthread_self()))
		pthread_detach(t);
	else
		pthread_join(t, NULL);
}

TL_API bool TL_CloseScanner(int scanner)
{
	pthread_t t;
	if (!lock_scanner(scanner))
		return false;
	bool r = stop_run(&t);
	sc.handle = 0;
	sc.preview = NULL;
	sc.scan = NULL;
	pthread_mutex_unlock(&mu);
	if (r)
		reap(t);
	tl_extras_close(scanner);
	return true;
}

/* ---- Scanner properties ---- */

TL_API bool TL_Scanner_GetName(int s, char *name)
{
	return tl_scanner_valid(s) && strcpy(name, "LiveTouch Quattro " SERIAL);
}

TL_API bool TL_Scanner_GetFirmwareVersion(int s, char *firmware)
{
	return tl_scanner_valid(s) && strcpy(firmware, "1.4.2-sim");
}

/* ScannerCapabilities: display, touch, beep, rolling. */
TL_API bool TL_Scanner_GetCapabilities(int s, bool *caps)
{
	if (!tl_scanner_valid(s))
		return false;
	caps[0] = caps[1] = caps[2] = true;
	caps[3] = false;
	return true;
}

TL_API bool TL_Scanner_Beep(int s) { return tl_scanner_valid(s); }

TL_API bool TL_Scanner_GetScanAreaBrightness(int s, int *v)
{
	if (!lock_scanner(s))
		return false;
	*v = sc.brightness;
	pthread_mutex_unlock(&mu);
	return true;
}

TL_API bool TL_Scanner_SetScanAreaBrightness(int s, int v)
{
	if (!lock_scanner(s))
		return false;
	bool ok = v >= 0 && v <= 100;
	if (ok)
		sc.brightness = v;
	pthread_mutex_unlock(&mu);
	return ok || tl_fail(TL_INVALID_ARGUMENT, "Brightness must be 0..100");
}

TL_API bool TL_Scanner_GetContrastControl(int s, int *value, int *min, int *max, int *def)
{
	return tl_scanner_valid(s) && (*value = *min = *max = *def = 1);
}

TL_API bool TL_Scanner_SetContrastControl(int s, int value)
{
	return tl_scanner_valid(s) && (value == 1 || tl_fail(TL_INVALID_ARGUMENT, "Contrast is automatic: only 1 is accepted"));
}

/* ---- Guidance display parts ---- */

static const tl_display_part_info parts[] = { { 1, TL_MONOCHROME, 16, 8, 128, 64 }, { 2, TL_COLOR, 0, 80, 240, 136 } };

const tl_display_part_info *tl_display_parts(int *count)
{
	*count = 2;
	return parts;
}

TL_API bool TL_Guidance_GetSupportedDisplayParts(int s, tl_list **list)
{
	if (!tl_scanner_valid(s))
		return false;
	*list = tl_list_new(2);
	for (int i = 0; i < 2; i++)
		(*list)->items[i] = memcpy(malloc(sizeof parts[i]), &parts[i], sizeof parts[i]);
	return true;
}

TL_API void TL_Guidance_FreeDisplayPartList(tl_list *list) { tl_list_free(list); }

TL_API bool TL_Guidance_GetDisplayPartDescription(int s, int part, char *description)
{
	if (!tl_scanner_valid(s))
		return false;
	if (part < 1 || part > 2)
		return tl_fail(TL_INVALID_ARGUMENT, "Unknown display part");
	const tl_display_part_info *p = &parts[part - 1];
	sprintf(description, "%s guidance display %dx%d", p->type == TL_COLOR ? "Color" : "Monochrome", p->width, p->height);
	return true;
}

/* ---- Scan modes (FingerPositions bits: 0 left unknown, 1..5 left thumb..little, 6 right unknown, 7..11 right) ---- */

static const int mode_fingers[NMODES] = {
	0xF00, 0x3C, 0x82, 0x80, 0x2, 0x104, 0x100, 0x200, 0x400, 0x800, 0x4, 0x8, 0x10, 0x20,
	0x300, 0xC00, 0xC, 0x30,
	0x80, 0x100, 0x200, 0x400, 0x800, 0x2, 0x4, 0x8, 0x10, 0x20
};

/* Required set, counts and allowed set of a mode: a single finger may also be that hand's unknown finger. */
static bool mode_sets(int mode, int *req, int *min, int *max, int *allowed)
{
	if (mode < 0 || mode >= NMODES)
		return tl_fail(TL_INVALID_ARGUMENT, "Unknown scan mode");
	*req = mode_fingers[mode];
	*min = 1;
	*max = __builtin_popcount(*req);
	*allowed = *req | (*max == 1 ? (*req & 0x3F ? 0x1 : 0x40) : 0);
	return true;
}

TL_API bool TL_Scanner_GetFingerSetsOfScanMode(int mode, bool *req, int *min, int *max, bool *allowed)
{
	int r = 0, a = 0;
	if (!mode_sets(mode, &r, min, max, &a))
		return false;
	for (int i = 0; i < MAX_FINGERS; i++) {
		req[i] = r >> i & 1;
		allowed[i] = a >> i & 1;
	}
	return true;
}

/* ScanModeCapabilities: mode, auto, manual. No rolling on this scanner. */
TL_API bool TL_Scanner_GetModeCapabilities(int s, int mode, bool *caps)
{
	int r, min, max, a;
	if (!tl_scanner_valid(s) || !mode_sets(mode, &r, &min, &max, &a))
		return false;
	caps[0] = caps[1] = caps[2] = mode < ROLLED;
	return true;
}

TL_API bool TL_Scanner_RegisterCallbackPreviewImage(int s, void *cb, void *ctx)
{
	if (!lock_scanner(s))
		return false;
	sc.preview = (preview_fn)cb;
	sc.preview_ctx = ctx;
	pthread_mutex_unlock(&mu);
	return true;
}

TL_API bool TL_Scanner_RegisterCallbackScanImageAvailable(int s, void *cb, void *ctx)
{
	if (!lock_scanner(s))
		return false;
	sc.scan = (scan_fn)cb;
	sc.scan_ctx = ctx;
	pthread_mutex_unlock(&mu);
	return true;
}

/* ---- Images of fingers ---- */

/* Left to right on the platen: left little..thumb, then right thumb..little; unknown fingers outermost. */
static const int platen_order[MAX_FINGERS] = { 0, 5, 4, 3, 2, 1, 7, 8, 9, 10, 11, 6 };

/*
 * Draws one ridged ellipse per finger of `fingers` on white, grown to `scale` (0..1; 0: no finger),
 * darker with a lower brightness. Pixels of a blob are 10..120. Returns the count; boxes get
 * left, top, width, height.
 */
static int render(unsigned char *img, int fingers, double scale, int brightness, int boxes[][4])
{
	int n = __builtin_popcount(fingers), k = 0, slot = n ? IMG_W / n : IMG_W;
	memset(img, 255, IMG_W * IMG_H);
	if (scale <= 0)
		return 0;
	for (int o = 0; o < MAX_FINGERS; o++) {
		if (!(fingers >> platen_order[o] & 1))
			continue;
		int cx = slot * k + slot / 2, cy = IMG_H / 2;
		int rx = (int)(fmin(slot * 0.35, 70) * scale), ry = (int)(160 * scale);
		int *b = boxes[k++];
		b[0] = cx - rx, b[1] = cy - ry, b[2] = 2 * rx + 1, b[3] = 2 * ry + 1;
		for (int y = -ry; y <= ry; y++)
			for (int x = -rx; x <= rx; x++) {
				double ex = (double)x / rx, ey = (double)y / ry;
				if (ex * ex + ey * ey > 1)
					continue;
				double ridge = 0.5 + 0.5 * sin(hypot(x, y * 0.6) * 0.7 + k);
				img[(cy + y) * IMG_W + cx + x] = (unsigned char)(10 + brightness / 2 + 60 * ridge);
			}
	}
	return k;
}

/* A 0..100 quality from the ridge contrast and fill of the finger's pixels inside its box. */
static int nfiq2(const unsigned char *img, const int *b)
{
	double n = 0, sum = 0, sq = 0;
	for (int y = b[1]; y < b[1] + b[3]; y++)
		for (int x = b[0]; x < b[0] + b[2]; x++) {
			int v = img[y * IMG_W + x];
			if (v < 255)
				n++, sum += v, sq += v * v;
		}
	if (!n)
		return 0;
	double m = sum / n, q = sqrt(fmax(sq / n - m * m, 0)) * 4 * n / (b[2] * b[3]);
	return q > 100 ? 100 : (int)(q + 0.5);
}

/* Evaluations, valid while the scan callback runs. */
struct eval { int id, count, box[MAX_FINGERS][4], nfiq[MAX_FINGERS]; bool attack; };
static struct eval *evals[4];

/* The evaluation `id`, checking `index` unless it is -1. */
static struct eval *eval_get(int id, int index)
{
	struct eval *e = NULL;
	pthread_mutex_lock(&mu);
	for (int i = 0; i < 4; i++)
		if (id && evals[i] && evals[i]->id == id)
			e = evals[i];
	pthread_mutex_unlock(&mu);
	if (!e)
		tl_fail(TL_INVALID_HANDLE, "Invalid evaluation handle");
	else if (index != -1 && (index < 0 || index >= e->count))
		return tl_fail(TL_INVALID_ARGUMENT, "Finger index out of range"), NULL;
	return e;
}

/* Puts `to` (given a new id) in the slot holding `from` (NULL: a free slot). */
static void eval_set(struct eval *from, struct eval *to)
{
	pthread_mutex_lock(&mu);
	if (to)
		to->id = next_id++;
	for (int i = 0; i < 4; i++)
		if (evals[i] == from) {
			evals[i] = to;
			break;
		}
	pthread_mutex_unlock(&mu);
}

TL_API bool TL_Evaluation_GetFingerCount(int ev, int *count)
{
	struct eval *e = eval_get(ev, -1);
	return e && (*count = e->count, true);
}

TL_API bool TL_Evaluation_GetFingerBoundingBox(int ev, int i, int *left, int *top, int *width, int *height)
{
	struct eval *e = eval_get(ev, i);
	if (!e)
		return false;
	*left = e->box[i][0], *top = e->box[i][1], *width = e->box[i][2], *height = e->box[i][3];
	return true;
}

TL_API bool TL_Evaluation_GetNFIQ2Score(int ev, int i, int *score)
{
	struct eval *e = eval_get(ev, i);
	return e && (*score = e->nfiq[i], true);
}

TL_API bool TL_Evaluation_WasAttackDetectionExecuted(int ev, bool *executed)
{
	struct eval *e = eval_get(ev, -1);
	return e && (*executed = e->attack, true);
}

/* The simulated fingers are live: no attack is ever detected. */
TL_API bool TL_Evaluation_WasAttackDetected(int ev, bool *detected)
{
	return eval_get(ev, -1) && !(*detected = false);
}

/* ---- Preview and scans, run by a stand-in thread ---- */

struct run { int id, fingers, disabled; bool scan; };

/* Scale of the fingers in frame f: none at first, then growing until they settle. */
static double settle(int f) { return f <= 0 ? 0 : fmin(1, 0.25 + 0.25 * f); }

/* Delivers frame f of run r, or its scan image when `final`; false once the run is stopped. */
static bool deliver(struct run *r, int f, bool final)
{
	pthread_mutex_lock(&mu);
	if (sc.run != r->id) {
		pthread_mutex_unlock(&mu);
		return false;
	}
	preview_fn pcb = sc.preview;
	scan_fn scb = sc.scan;
	void *ctx = final ? sc.scan_ctx : sc.preview_ctx;
	int brightness = sc.brightness;
	if (final)
		sc.busy = false;	/* idle again: the callback may start the next scan */
	pthread_mutex_unlock(&mu);
	if (final ? !scb : !pcb)
		return true;
	struct eval e = { .attack = !(r->disabled & ATTACK_OFF) };
	unsigned char *img = malloc(IMG_W * IMG_H);
	e.count = render(img, r->fingers, final ? 1 : settle(f), brightness, e.box);
	for (int i = 0; final && i < e.count; i++)
		e.nfiq[i] = r->disabled & NFIQ2_OFF ? 0 : nfiq2(img, e.box[i]);
	int h = tl_image_new(TL_GRAY8, IMG_W, IMG_H, img);
	if (!h)
		return true;
	if (!final) {
		pcb(ctx, h, e.count ? 0 : 1);	/* ImageContentFeedback OK, NO_FINGER */
		return true;
	}
	eval_set(NULL, &e);
	scb(ctx, h, 0, e.id);
	eval_set(&e, NULL);
	return true;
}

/* A preview runs until stopped; a scan shows a few preview images, then its scan image. */
static void *worker(void *arg)
{
	struct run *r = arg;
	bool alive = true;
	for (int f = 0; alive && (!r->scan || f < 3); f++) {
		alive = deliver(r, r->scan ? f : f - 2, false);
		usleep(FRAME_US);
	}
	if (alive && r->scan)
		deliver(r, 0, true);
	free(r);
	return NULL;
}

static bool start(int s, int mode, int fingers, int disabled, bool scan)
{
	int req = 0, min, max = 0, allowed = 0, err;
	pthread_t t, old;
	if (!tl_scanner_valid(s) || !mode_sets(mode, &req, &min, &max, &allowed))
		return false;
	if (mode >= ROLLED)
		return tl_fail(TL_NOT_SUPPORTED, "This scanner cannot scan rolled fingers");
	if (!fingers)
		fingers = req;
	if (fingers & ~allowed || __builtin_popcount(fingers) > max)
		return tl_fail(TL_INVALID_ARGUMENT, "These fingers are not allowed in this scan mode");
	if (!lock_scanner(s))
		return false;
	if (sc.busy) {
		pthread_mutex_unlock(&mu);
		return tl_fail(TL_INVALID_STATE, "The scanner is busy");
	}
	struct run *r = malloc(sizeof *r);
	*r = (struct run){ ++sc.run, fingers, disabled, scan };
	bool reap_old = sc.has_thread;
	old = sc.thread;
	err = pthread_create(&t, NULL, worker, r);
	sc.busy = sc.has_thread = !err;
	sc.thread = t;
	pthread_mutex_unlock(&mu);
	if (reap_old)
		reap(old);
	if (err)
		free(r);
	return !err || tl_fail(TL_IO_ERROR, "Cannot start the scanner thread");
}

TL_API bool TL_Scanner_StartPreview(int s, int mode, int fingers, int disabled) { return start(s, mode, fingers, disabled, false); }
TL_API bool TL_Scanner_StartScan(int s, int mode, int fingers, int disabled) { return start(s, mode, fingers, disabled, true); }
TL_API bool TL_Scanner_StartAutoScan(int s, int mode, int fingers, int disabled) { return start(s, mode, fingers, disabled, true); }

TL_API bool TL_Scanner_AbortPreview(int s)
{
	pthread_t t;
	if (!lock_scanner(s))
		return false;
	bool r = stop_run(&t);
	pthread_mutex_unlock(&mu);
	if (r)
		reap(t);
	return true;
}
