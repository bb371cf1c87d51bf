#include "standin.h"

void tl_extras_close(int scanner) { (void)scanner; }
