/*
 * Stand-in for the LiveTouch scanner's native SDK (MelteVia.dll), built into libMelteVia.so.
 * It is not the maker's code: a plain simulated device, written from the P/Invoke declarations in
 * src/MelteVia.NET/MelteVia.NET.cs. This header holds what its source files share.
 */
#ifndef STANDIN_H
#define STANDIN_H

#include <stdbool.h>
#include <stddef.h>
#include <stdint.h>

#define TL_API __attribute__((visibility("default")))
#define TL_MAX_STRING_SIZE 255
#define TL_MAX_HANDLES 64

/* The values of the C# enums in src/MelteVia.NET: both sides must agree. */
enum tl_error_type { TL_NONE, TL_INVALID_ARGUMENT, TL_INVALID_HANDLE, TL_INVALID_STATE, TL_NOT_SUPPORTED, TL_IO_ERROR };
enum tl_image_format { TL_GRAY8, TL_ARGB32 };
enum tl_display_type { TL_MONOCHROME, TL_COLOR };
enum tl_touch_action { TL_TOUCH_NONE, TL_TOUCH_DOWN, TL_TOUCH_UP };
enum tl_finger_set_id {
	TL_SET_UNKNOWN, TL_SET_RIGHT_THUMB, TL_SET_RIGHT_INDEX, TL_SET_RIGHT_MIDDLE, TL_SET_RIGHT_RING, TL_SET_RIGHT_LITTLE,
	TL_SET_LEFT_THUMB, TL_SET_LEFT_INDEX, TL_SET_LEFT_MIDDLE, TL_SET_LEFT_RING, TL_SET_LEFT_LITTLE,
	TL_SET_RIGHT_4_FINGERS, TL_SET_LEFT_4_FINGERS, TL_SET_BOTH_THUMBS
};
enum tl_finger_id { TL_FINGER_THUMB = 1, TL_FINGER_INDEX = 2, TL_FINGER_MIDDLE = 4, TL_FINGER_RING = 8, TL_FINGER_LITTLE = 16 };

/* DisplayPartInfo (Pack=1). */
#pragma pack(push, 1)
typedef struct { int32_t ident, type, left, top, width, height; } tl_display_part_info;
#pragma pack(pop)

/* A list as MarshalReader reads it: an IntPtr-sized count, then a pointer to `count` item pointers. */
typedef struct { intptr_t count; void **items; } tl_list;
tl_list *tl_list_new(size_t count);          /* items zeroed */
void tl_list_free(tl_list *list);            /* frees each item, the items and the list */

/* Sets the calling thread's last error, read by TL_GetLastError (code 1000 + type), and returns false. */
bool tl_fail(enum tl_error_type type, const char *message);
/* True when `scanner` is the handle of an open scanner; otherwise sets the last error and returns false. */
bool tl_scanner_valid(int scanner);
/* A new image handle for TL_Image_* / TL_GrayscaleImage_*; takes ownership of `data` (malloc'ed).
 * Returns 0, with the last error set and `data` freed, when TL_MAX_HANDLES images are unreleased. */
int tl_image_new(enum tl_image_format format, int width, int height, unsigned char *data);
/* Runs fn(arg) on a new thread of the stand-in, the way a device calls back. */
void tl_async(void (*fn)(void *), void *arg);
/* The guidance display parts of the simulated scanner. */
const tl_display_part_info *tl_display_parts(int *count);
/* Defined in extras.c: forgets the state kept for a scanner that TL_CloseScanner closes. */
void tl_extras_close(int scanner);

/*
 * Scan images (GRAY8) have a white (255) background; each finger is a dark, ridged blob, and no two
 * blobs touch, so that segmentation can find each finger from the pixels alone. Blob pixels are
 * 10..120. Blobs lie side by side, left to right: left little, ring, middle, index, thumb, then right
 * thumb, index, middle, ring, little (an unknown finger outermost on its hand's side).
 */

#endif
