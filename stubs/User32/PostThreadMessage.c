/* Stand-in for Windows' User32.dll, which Linux lacks: only PostThreadMessage, which S3Util calls
   to post transfer progress to the waiting thread. There is no thread message queue here, so each
   message is printed to stderr and reported as posted. */
#include <stdint.h>
#include <stdio.h>

int PostThreadMessage(uint32_t tid, uint32_t msg, int32_t wParam, int32_t lParam)
{
    fprintf(stderr, "PostThreadMessage tid=%u msg=0x%04x wParam=%d lParam=%d\n", tid, msg, wParam, lParam);
    return 1;
}
