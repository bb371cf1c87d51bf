/*
 * Part of the stand-in for the scanner's native SDK MelteVia.dll; not the maker's code.
 * Start/end screens, guidance display contents, the touch display, signature recording, licence
 * stores and segmentation of finger-set images, simulated in memory.
 */
#include "standin.h"
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define MAX_PARTS 8
#define MAX_LISTENERS 16
#define MAX_BUTTONS 16
#define MAX_LICENSES 32
#define MAX_POINTS 256
#define MAX_SEGMENTS 16
#define STROKE 40	/* points of one simulated pen stroke */
#define TOUCH_W 800	/* the touch display */
#define TOUCH_H 480
#define LOCK() pthread_mutex_lock(&mu)
#define UNLOCK() pthread_mutex_unlock(&mu)

typedef void (*animation_cb)(void *, bool);
typedef void (*button_cb)(void *);
typedef void (*guidance_cb)(void *, int, int, float);
typedef void (*preview_cb)(void *, int, int, float, float, uint32_t);
typedef void (*scan_cb)(void *, int);

#pragma pack(push, 1)
typedef struct { int32_t id; char name[TL_MAX_STRING_SIZE + 1]; } license;
#pragma pack(pop)

typedef struct { int x, y, w, h; button_cb cb; void *ctx; } button;
typedef struct { void *cb, *ctx; int w, h, pen; } sig_target;
typedef struct { float x, y; } point;
typedef struct { license items[MAX_LICENSES]; int count; } store;

/* What is kept for the open scanner (the stand-in has one). opened, touch and recording hold unique
 * session numbers (0: none), so that a stand-in thread of an ended session does nothing. */
typedef struct {
	int scanner; unsigned opened;
	unsigned char *content[MAX_PARTS];	/* RGB at each part's size; NULL: dark */
	button buttons[MAX_BUTTONS]; int nbuttons; unsigned touch;
	int rect[4]; sig_target preview, scan;
	point points[MAX_POINTS]; int npoints; unsigned recording;
	store licenses;
} slot;

typedef struct { int id, part, w, h; guidance_cb cb; void *ctx; double t0; } listener;
typedef struct { unsigned session; void *cb, *ctx; } job;
typedef struct { int set, left, top, w, h; unsigned char *data; } segment;
typedef struct { int count; segment seg[MAX_SEGMENTS]; } segments;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static unsigned serial;
static int listener_ids, license_ids;
static slot sc;
static listener listeners[MAX_LISTENERS];
static store local;
static segments *segs[TL_MAX_HANDLES];	/* handle = index + 1 */

static double now(void)
{
	struct timespec t;
	clock_gettime(CLOCK_MONOTONIC, &t);
	return t.tv_sec + t.tv_nsec / 1e9;
}

static bool unlock_fail(enum tl_error_type type, const char *message)
{
	UNLOCK();
	return tl_fail(type, message);
}

/* Locks the state of a valid scanner (sc); false after tl_fail. */
static bool lock_slot(int scanner)
{
	if (!tl_scanner_valid(scanner)) return false;
	LOCK();
	if (sc.scanner != scanner) sc = (slot){ .scanner = scanner, .opened = ++serial };
	return true;
}

/* Starts fn on a stand-in thread with a job of session `session` (called locked, unlocks). */
static bool start_job(void (*fn)(void *), unsigned session, void *cb, void *ctx)
{
	job *j = malloc(sizeof *j);
	*j = (job){ session, cb, ctx };
	UNLOCK();
	tl_async(fn, j);
	return true;
}

static bool on_touch_display(int x, int y, int w, int h)
{
	return x >= 0 && y >= 0 && w > 0 && h > 0 && x + w <= TOUCH_W && y + h <= TOUCH_H;
}

/* ---- start and end screens: a 100 ms animation ---- */

static void screen_run(void *arg)
{
	job *j = arg;
	usleep(100000);
	LOCK();
	bool live = sc.opened == j->session;
	UNLOCK();
	if (live && j->cb) ((animation_cb)j->cb)(j->ctx, false);
	free(j);
}

static bool show_screen(int scanner, int workflow, void *cb, void *ctx)
{
	if (workflow < 0 || workflow > 2) return tl_fail(TL_INVALID_ARGUMENT, "unknown workflow");
	return lock_slot(scanner) && start_job(screen_run, sc.opened, cb, ctx);
}

TL_API bool TL_Scanner_ShowStartScreen(int scanner, int workflow, void *cb, void *ctx) { return show_screen(scanner, workflow, cb, ctx); }
TL_API bool TL_Scanner_ShowEndScreen(int scanner, int workflow, void *cb, void *ctx) { return show_screen(scanner, workflow, cb, ctx); }

/* ---- guidance displays ---- */

static const tl_display_part_info *part_of(int ident, int *index)
{
	int n;
	const tl_display_part_info *p = tl_display_parts(&n);
	for (int i = 0; i < n && i < MAX_PARTS; i++)
		if (p[i].ident == ident) { *index = i; return p + i; }
	tl_fail(TL_INVALID_ARGUMENT, "unknown display part");
	return NULL;
}

/* A number of a PNM header, skipping whitespace and comments; -1 when there is none. */
static int pnm_number(FILE *f)
{
	int c, n = -1;
	while ((c = fgetc(f)) != EOF && n < (1 << 20)) {
		if (c == '#') { while ((c = fgetc(f)) != EOF && c != '\n'); continue; }
		if (isdigit(c)) n = (n < 0 ? 0 : n * 10) + c - '0';
		else if (n >= 0) break;
	}
	return n;
}

/* Reads a binary PGM (P5) or PPM (P6) file as RGB scaled to w x h; NULL after tl_fail. */
static unsigned char *load_image(const char *path, int w, int h)
{
	FILE *f = path ? fopen(path, "rb") : NULL;
	if (!f) { tl_fail(TL_IO_ERROR, "cannot open the image file"); return NULL; }
	int ch = fgetc(f) == 'P' ? fgetc(f) - '4' : 0;	/* P5: 1, P6: 2 (3 channels) */
	int pw = pnm_number(f), ph = pnm_number(f), max = pnm_number(f);
	ch = ch == 2 ? 3 : ch == 1;
	size_t size = ch && pw > 0 && ph > 0 && max > 0 && max < 256 ? (size_t)pw * ph * ch : 0;
	unsigned char *px = size ? malloc(size) : NULL, *out = NULL;
	if (px && fread(px, 1, size, f) == size) {
		out = malloc((size_t)w * h * 3);
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++) {
				const unsigned char *p = px + ((size_t)((long long)y * ph / h) * pw + (long long)x * pw / w) * ch;
				for (int k = 0; k < 3; k++) out[((size_t)y * w + x) * 3 + k] = p[ch == 3 ? k : 0] * 255 / max;
			}
	}
	free(px);
	fclose(f);
	if (!out) tl_fail(TL_IO_ERROR, "cannot read the image file (binary PGM or PPM)");
	return out;
}

typedef struct { int id, format, w, h, part; void *cb, *ctx; float time; unsigned char *data; } image_job;

/* Delivers a display image while its listener is registered, or a signature (id 0). */
static void image_run(void *arg)
{
	image_job *j = arg;
	bool live = !j->id;
	LOCK();
	for (int i = 0; i < MAX_LISTENERS; i++) live |= listeners[i].id == j->id;
	UNLOCK();
	int image = live ? tl_image_new(j->format, j->w, j->h, j->data) : (free(j->data), 0);
	if (image && j->id) ((guidance_cb)j->cb)(j->ctx, image, j->part, j->time);
	else if (image) ((scan_cb)j->cb)(j->ctx, image);
	free(j);
}

/* Sends each listener of the part (or only listener `only`) the content at its size: GRAY8 for a
 * monochrome part, ARGB32 (bytes B, G, R, A) for a colour part. Called locked; unlocks. */
static bool deliver(const tl_display_part_info *p, int index, int only)
{
	static const unsigned char dark[3];
	bool color = p->type == TL_COLOR;
	for (listener *l = listeners; l < listeners + MAX_LISTENERS; l++) {
		if (!l->id || l->part != p->ident || (only && l->id != only)) continue;
		image_job *j = malloc(sizeof *j);
		*j = (image_job){ l->id, color ? TL_ARGB32 : TL_GRAY8, l->w, l->h, p->ident, l->cb, l->ctx,
			(float)(now() - l->t0), malloc((size_t)l->w * l->h * (color ? 4 : 1)) };
		for (int y = 0; y < l->h; y++)
			for (int x = 0; x < l->w; x++) {
				const unsigned char *c = sc.content[index] ? sc.content[index] + ((size_t)(y * p->height / l->h) * p->width + x * p->width / l->w) * 3 : dark;
				unsigned char *o = j->data + ((size_t)y * l->w + x) * (color ? 4 : 1);
				if (color) { o[0] = c[2]; o[1] = c[1]; o[2] = c[0]; o[3] = 255; }
				else o[0] = (c[0] * 299 + c[1] * 587 + c[2] * 114) / 1000;
			}
		tl_async(image_run, j);
	}
	UNLOCK();
	return true;
}

/* Sets a part's content (taking `content`) and tells its listeners. */
static bool set_content(int scanner, const tl_display_part_info *p, int index, unsigned char *content)
{
	if (!lock_slot(scanner)) { free(content); return false; }
	free(sc.content[index]);
	sc.content[index] = content;
	return deliver(p, index, 0);
}

TL_API bool TL_Guidance_FillDisplay(int scanner, int ident, int r, int g, int b)
{
	int i;
	const tl_display_part_info *p = part_of(ident, &i);
	if (!p) return false;
	if (r < 0 || r > 255 || g < 0 || g > 255 || b < 0 || b > 255) return tl_fail(TL_INVALID_ARGUMENT, "colour values lie in 0..255");
	size_t n = (size_t)p->width * p->height;
	unsigned char *c = malloc(n * 3);
	for (size_t k = 0; k < n; k++) { c[3 * k] = r; c[3 * k + 1] = g; c[3 * k + 2] = b; }
	return set_content(scanner, p, i, c);
}

TL_API bool TL_Guidance_SetDisplayContentFromFile(int scanner, int ident, const char *path)
{
	int i;
	const tl_display_part_info *p = part_of(ident, &i);
	unsigned char *c = p ? load_image(path, p->width, p->height) : NULL;
	return c && set_content(scanner, p, i, c);
}

TL_API bool TL_Guidance_RegisterListenerImageAvailable(int scanner, int w, int h, int ident, guidance_cb cb, void *ctx, int *handle)
{
	int i;
	const tl_display_part_info *p = part_of(ident, &i);
	if (!p) return false;
	if (w <= 0 || h <= 0 || !cb) return tl_fail(TL_INVALID_ARGUMENT, "invalid image size or callback");
	if (!lock_slot(scanner)) return false;
	listener *l = listeners;
	while (l < listeners + MAX_LISTENERS && l->id) l++;
	if (l == listeners + MAX_LISTENERS) return unlock_fail(TL_INVALID_STATE, "too many listeners");
	*l = (listener){ ++listener_ids, ident, w, h, cb, ctx, now() };
	*handle = l->id;
	return deliver(p, i, l->id);
}

TL_API bool TL_Guidance_UnregisterListenerImageAvailable(int scanner, int handle)
{
	if (!lock_slot(scanner)) return false;
	for (listener *l = listeners; l < listeners + MAX_LISTENERS; l++)
		if (l->id && l->id == handle) { l->id = 0; UNLOCK(); return true; }
	return unlock_fail(TL_INVALID_HANDLE, "unknown listener");
}

/* ---- touch display: a simulated user touches the centre of the first button once ---- */

static void touch_run(void *arg)
{
	job *j = arg;
	button hit[MAX_BUTTONS];
	int n = 0;
	usleep(50000);
	LOCK();
	if (sc.touch == j->session && sc.nbuttons) {
		int x = sc.buttons[0].x + sc.buttons[0].w / 2, y = sc.buttons[0].y + sc.buttons[0].h / 2;
		for (button *b = sc.buttons; b < sc.buttons + sc.nbuttons; b++)
			if (x >= b->x && x < b->x + b->w && y >= b->y && y < b->y + b->h) hit[n++] = *b;
	}
	UNLOCK();
	for (int i = 0; i < n; i++) hit[i].cb(hit[i].ctx);
	free(j);
}

TL_API bool TL_TouchDisplay_SetBackgroundImage(int scanner, const char *path)
{
	unsigned char *c = load_image(path, TOUCH_W, TOUCH_H);	/* read and checked; nothing shows it */
	if (!c) return false;
	free(c);
	return tl_scanner_valid(scanner);
}

TL_API bool TL_TouchDisplay_RegisterButton(int scanner, int x, int y, int w, int h, button_cb cb, void *ctx)
{
	if (!on_touch_display(x, y, w, h) || !cb) return tl_fail(TL_INVALID_ARGUMENT, "the button must lie on the touch display");
	if (!lock_slot(scanner)) return false;
	if (sc.nbuttons == MAX_BUTTONS) return unlock_fail(TL_INVALID_STATE, "too many buttons");
	sc.buttons[sc.nbuttons++] = (button){ x, y, w, h, cb, ctx };
	UNLOCK();
	return true;
}

TL_API bool TL_TouchDisplay_StartButtonMonitoring(int scanner)
{
	if (!lock_slot(scanner)) return false;
	if (!sc.nbuttons) return unlock_fail(TL_INVALID_STATE, "no buttons registered");
	return start_job(touch_run, sc.touch = ++serial, NULL, NULL);
}

static bool touch_stop(int scanner, bool unregister)
{
	if (!lock_slot(scanner)) return false;
	sc.touch = 0;
	if (unregister) sc.nbuttons = 0;
	UNLOCK();
	return true;
}

TL_API bool TL_TouchDisplay_StopButtonMonitoring(int scanner) { return touch_stop(scanner, false); }
TL_API bool TL_TouchDisplay_UnregisterButtons(int scanner) { return touch_stop(scanner, true); }

/* ---- signature: a simulated pen draws a wave from left to right across the sign rectangle ---- */

/* The stroke mapped from the sign rectangle to t's size and pen width: GRAY8, black on white. Called locked. */
static unsigned char *render(const sig_target *t)
{
	unsigned char *img = malloc((size_t)t->w * t->h);
	memset(img, 255, (size_t)t->w * t->h);
	float sx = t->w / (float)sc.rect[2], sy = t->h / (float)sc.rect[3];
	for (int i = 0; i < sc.npoints; i++) {
		const point *a = sc.points + (i ? i - 1 : 0), *b = sc.points + i;
		float ax = (a->x - sc.rect[0]) * sx, ay = (a->y - sc.rect[1]) * sy, bx = (b->x - sc.rect[0]) * sx, by = (b->y - sc.rect[1]) * sy;
		int steps = (int)fmaxf(fabsf(bx - ax), fabsf(by - ay)) + 1;
		for (int k = 0; k <= steps; k++) {
			int cx = (int)(ax + (bx - ax) * k / steps), cy = (int)(ay + (by - ay) * k / steps);
			for (int y = cy - (t->pen - 1) / 2; y <= cy + t->pen / 2; y++)
				for (int x = cx - (t->pen - 1) / 2; x <= cx + t->pen / 2; x++)
					if (x >= 0 && y >= 0 && x < t->w && y < t->h) img[(size_t)y * t->w + x] = 0;
		}
	}
	return img;
}

static void pen_run(void *arg)
{
	job *j = arg;
	double t0 = now();
	for (int i = 0; i < STROKE; i++) {
		usleep(5000);
		LOCK();
		if (sc.recording != j->session) { UNLOCK(); break; }
		float t = i / (float)(STROKE - 1);
		point p = { sc.rect[0] + sc.rect[2] * (0.1f + 0.8f * t), sc.rect[1] + sc.rect[3] * (0.5f - 0.3f * sinf(6.2831853f * t)) };
		if (sc.npoints < MAX_POINTS) sc.points[sc.npoints++] = p;
		sig_target v = sc.preview;
		unsigned char *img = v.cb ? render(&v) : NULL;
		UNLOCK();
		int image = img ? tl_image_new(TL_GRAY8, v.w, v.h, img) : 0;
		if (image) ((preview_cb)v.cb)(v.ctx, image, i == 0 ? TL_TOUCH_DOWN : i == STROKE - 1 ? TL_TOUCH_UP : TL_TOUCH_NONE, p.x, p.y, (uint32_t)((now() - t0) * 1000));
	}
	free(j);
}

TL_API bool TL_Signature_SetSignRect(int scanner, int x, int y, int w, int h)
{
	if (!on_touch_display(x, y, w, h)) return tl_fail(TL_INVALID_ARGUMENT, "the sign rectangle must lie on the touch display");
	if (!lock_slot(scanner)) return false;
	memcpy(sc.rect, (int[4]){ x, y, w, h }, sizeof sc.rect);
	UNLOCK();
	return true;
}

static bool sig_register(int scanner, bool preview, void *cb, void *ctx, int w, int h, int pen)
{
	if (cb && (w <= 0 || h <= 0 || pen <= 0)) return tl_fail(TL_INVALID_ARGUMENT, "invalid image size or pen width");
	if (!lock_slot(scanner)) return false;
	*(preview ? &sc.preview : &sc.scan) = (sig_target){ cb, ctx, w, h, pen };
	UNLOCK();
	return true;
}

TL_API bool TL_Signature_RegisterCallbackPreviewImage(int scanner, void *cb, void *ctx, int w, int h, int pen) { return sig_register(scanner, true, cb, ctx, w, h, pen); }
TL_API bool TL_Signature_RegisterCallbackScanImage(int scanner, void *cb, void *ctx, int w, int h, int pen) { return sig_register(scanner, false, cb, ctx, w, h, pen); }

TL_API bool TL_Signature_StartRecord(int scanner)
{
	if (!lock_slot(scanner)) return false;
	if (!sc.rect[2] || !sc.preview.cb || !sc.scan.cb) return unlock_fail(TL_INVALID_STATE, "no sign rectangle or callbacks");
	if (sc.recording) return unlock_fail(TL_INVALID_STATE, "already recording");
	sc.npoints = 0;
	return start_job(pen_run, sc.recording = ++serial, NULL, NULL);
}

TL_API bool TL_Signature_StopRecord(int scanner)
{
	if (!lock_slot(scanner)) return false;
	if (!sc.recording) return unlock_fail(TL_INVALID_STATE, "not recording");
	sc.recording = 0;
	if (sc.scan.cb) {
		image_job *j = malloc(sizeof *j);
		*j = (image_job){ 0, TL_GRAY8, sc.scan.w, sc.scan.h, 0, sc.scan.cb, sc.scan.ctx, 0, render(&sc.scan) };
		tl_async(image_run, j);
	}
	UNLOCK();
	return true;
}

TL_API bool TL_Signature_ResetRecord(int scanner)
{
	if (!lock_slot(scanner)) return false;
	sc.npoints = 0;
	UNLOCK();
	return true;
}

/* ---- licences: the local store and one per scanner; nothing is unlocked by them ---- */

/* Locks and returns the local store or the scanner's; NULL after tl_fail. */
static store *lock_store(bool is_local, int scanner)
{
	if (is_local) { LOCK(); return &local; }
	return lock_slot(scanner) ? &sc.licenses : NULL;
}

static bool license_add(bool is_local, int scanner, const char *path)
{
	FILE *f = path ? fopen(path, "r") : NULL;
	if (!f) return tl_fail(TL_IO_ERROR, "cannot open the licence file");
	char line[TL_MAX_STRING_SIZE + 1] = "";
	bool ok = fgets(line, sizeof line, f) || !ferror(f);
	fclose(f);
	if (!ok) return tl_fail(TL_IO_ERROR, "cannot read the licence file");
	char *b = line, *e = line + strlen(line);
	while (*b && isspace((unsigned char)*b)) b++;
	while (e > b && isspace((unsigned char)e[-1])) e--;
	*e = 0;
	store *st = lock_store(is_local, scanner);
	if (!st) return false;
	if (st->count == MAX_LICENSES) return unlock_fail(TL_INVALID_STATE, "too many licences");
	license *l = st->items + st->count++;
	l->id = ++license_ids;
	strcpy(l->name, b);
	UNLOCK();
	return true;
}

static bool license_list(bool is_local, int scanner, tl_list **list)
{
	store copy, *st = lock_store(is_local, scanner);
	if (!st) return false;
	copy = *st;
	UNLOCK();
	*list = tl_list_new(copy.count);
	for (int i = 0; i < copy.count; i++) (*list)->items[i] = memcpy(malloc(sizeof(license)), copy.items + i, sizeof(license));
	return true;
}

static bool license_delete(bool is_local, int scanner, const license *l)
{
	store *st = lock_store(is_local, scanner);
	if (!st) return false;
	for (int i = 0; l && i < st->count; i++)
		if (st->items[i].id == l->id) {
			memmove(st->items + i, st->items + i + 1, (--st->count - i) * sizeof(license));
			UNLOCK();
			return true;
		}
	return unlock_fail(TL_INVALID_ARGUMENT, "unknown licence");
}

TL_API bool TL_License_AddLocalLicense(const char *path) { return license_add(true, 0, path); }
TL_API bool TL_License_AddScannerLicense(int scanner, const char *path) { return license_add(false, scanner, path); }
TL_API bool TL_License_GetLocalLicenses(tl_list **list) { return license_list(true, 0, list); }
TL_API bool TL_License_GetScannerLicenses(int scanner, tl_list **list) { return license_list(false, scanner, list); }
TL_API bool TL_License_DeleteLocalLicense(const license *l) { return license_delete(true, 0, l); }
TL_API bool TL_License_DeleteScannerLicense(int scanner, const license *l) { return license_delete(false, scanner, l); }
TL_API bool TL_License_FreeLicenses(tl_list *list) { tl_list_free(list); return true; }

/* ---- segmentation: runs of columns holding dark (< 128) pixels, one per finger ---- */

static int finger_of(int set) { return set <= TL_SET_RIGHT_LITTLE ? 1 << (set - 1) : 1 << (set - TL_SET_LEFT_THUMB); }

TL_API bool TL_Segmentation_ExtractSegmentsFromImage(int set, int w, int h, const unsigned char *data, int missing, int *handle)
{
	/* Left to right in the image: right index to little, left little to index, left thumb then right. */
	static const int order[3][4] = {
		{ TL_SET_RIGHT_INDEX, TL_SET_RIGHT_MIDDLE, TL_SET_RIGHT_RING, TL_SET_RIGHT_LITTLE },
		{ TL_SET_LEFT_LITTLE, TL_SET_LEFT_RING, TL_SET_LEFT_MIDDLE, TL_SET_LEFT_INDEX },
		{ TL_SET_LEFT_THUMB, TL_SET_RIGHT_THUMB } };
	if (set < TL_SET_UNKNOWN || set > TL_SET_BOTH_THUMBS || w <= 0 || h <= 0 || !data)
		return tl_fail(TL_INVALID_ARGUMENT, "invalid finger set or image");
	bool single = set && set < TL_SET_RIGHT_4_FINGERS;
	int fingers[MAX_SEGMENTS] = { 0 }, nf = set ? 0 : MAX_SEGMENTS, runs[MAX_SEGMENTS][2], nr = 0, gap = w / 100 + 2, last = -w;
	for (int k = 0; set >= TL_SET_RIGHT_4_FINGERS && k < 4; k++) {
		int f = order[set - TL_SET_RIGHT_4_FINGERS][k];
		if (f && !(missing & finger_of(f))) fingers[nf++] = f;
	}
	if (single && !(missing & finger_of(set))) fingers[nf++] = set;
	for (int x = 0; x < w; x++) {	/* gaps of up to `gap` columns (between ridges) are bridged */
		bool dark = false;
		for (int y = 0; y < h && !dark; y++) dark = data[(size_t)y * w + x] < 128;
		if (!dark) continue;
		if (nr && x - last <= gap) runs[nr - 1][1] = x;
		else if (nr < MAX_SEGMENTS) { runs[nr][0] = runs[nr][1] = x; nr++; }
		else break;
		last = x;
	}
	if (single && nr > 1) { runs[0][1] = runs[nr - 1][1]; nr = 1; }
	segments *r = calloc(1, sizeof *r);
	for (int i = 0; i < nr && i < nf; i++) {
		int x0 = runs[i][0], x1 = runs[i][1], y0 = h, y1 = 0;
		for (int y = 0; y < h; y++)
			for (int x = x0; x <= x1; x++)
				if (data[(size_t)y * w + x] < 128) { if (y < y0) y0 = y; y1 = y; break; }
		segment *g = r->seg + r->count++;
		*g = (segment){ fingers[i], x0, y0, x1 - x0 + 1, y1 - y0 + 1, malloc((size_t)(x1 - x0 + 1) * (y1 - y0 + 1)) };
		for (int y = 0; y < g->h; y++) memcpy(g->data + (size_t)y * g->w, data + (size_t)(y0 + y) * w + x0, g->w);
	}
	LOCK();
	for (int i = 0; i < TL_MAX_HANDLES; i++)
		if (!segs[i]) { segs[i] = r; *handle = i + 1; UNLOCK(); return true; }
	UNLOCK();
	for (int i = 0; i < r->count; i++) free(r->seg[i].data);
	free(r);
	return tl_fail(TL_INVALID_STATE, "too many segmentations");
}

static segments *segmentation(int handle)
{
	LOCK();
	segments *r = handle > 0 && handle <= TL_MAX_HANDLES ? segs[handle - 1] : NULL;
	UNLOCK();
	return r ? r : (tl_fail(TL_INVALID_HANDLE, "unknown segmentation"), NULL);
}

static segment *segment_at(int handle, int index)
{
	segments *r = segmentation(handle);
	if (r && (index < 0 || index >= r->count)) return tl_fail(TL_INVALID_ARGUMENT, "no such segment"), NULL;
	return r ? r->seg + index : NULL;
}

TL_API bool TL_Segmentation_GetFingerSet(int handle, int index, int *set)
{
	segment *g = segment_at(handle, index);
	return g && (*set = g->set, true);
}

TL_API bool TL_Segmentation_GetSegmentOrigin(int handle, int index, int *left, int *top)
{
	segment *g = segment_at(handle, index);
	return g && (*left = g->left, *top = g->top, true);
}

TL_API bool TL_Segmentation_GetImageWidth(int handle, int index, int *width)
{
	segment *g = segment_at(handle, index);
	return g && (*width = g->w, true);
}

TL_API bool TL_Segmentation_GetImageHeight(int handle, int index, int *height)
{
	segment *g = segment_at(handle, index);
	return g && (*height = g->h, true);
}

TL_API bool TL_Segmentation_GetImageData(int handle, int index, unsigned char **data)
{
	segment *g = segment_at(handle, index);
	return g && (*data = g->data, true);
}

TL_API bool TL_Segmentation_GetSegmentsCount(int handle, int *count)
{
	segments *r = segmentation(handle);
	return r && (*count = r->count, true);
}

TL_API void TL_Segmentation_ReleaseSegments(int handle)
{
	LOCK();
	segments *r = handle > 0 && handle <= TL_MAX_HANDLES ? segs[handle - 1] : NULL;
	if (r) segs[handle - 1] = NULL;
	UNLOCK();
	for (int i = 0; r && i < r->count; i++) free(r->seg[i].data);
	free(r);
}

void tl_extras_close(int scanner)
{
	LOCK();
	if (sc.scanner == scanner) {
		memset(listeners, 0, sizeof listeners);
		for (int i = 0; i < MAX_PARTS; i++) free(sc.content[i]);
		memset(&sc, 0, sizeof sc);
	}
	UNLOCK();
}
