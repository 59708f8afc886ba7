/* Stand-in for scanRDLL.dll, the native helper over the phone's camera, on Linux. The named
 * mutex is a lock file in the temporary folder, shared by every process. The camera copies the
 * JPEG named by ZENDENEX_CAMERA_IMAGE; without it the user is taken to have cancelled. The
 * largest capture size comes from ZENDENEX_CAPTURE_SIZE (WIDTHxHEIGHT, default 2048x1536). */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <unistd.h>

static uint16_t *to_utf16(const char *s)
{
    size_t n = strlen(s);
    uint16_t *w = malloc((n + 1) * 2);
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)s[i];
    return w;
}

void *fnCreateMutex(const char *name, int *already_exists)
{
    char path[4096];
    const char *tmp = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
    int n = snprintf(path, sizeof path, "%s/zendenex-mutex-", tmp);
    for (const char *p = name; *p && n < (int)sizeof path - 6; p++)
        path[n++] = (*p == '/' || *p == ' ') ? '_' : *p;
    strcpy(path + n, ".lock");
    *already_exists = 0;
    int fd = open(path, O_CREAT | O_RDWR, 0666);
    if (fd < 0) return NULL;
    if (flock(fd, LOCK_EX | LOCK_NB) != 0) {
        *already_exists = 1;
        close(fd);
        return NULL;
    }
    return (void *)(intptr_t)(fd + 1);
}

int fnReleaseMutex(void *handle)
{
    int fd = (int)(intptr_t)handle - 1;
    if (fd < 0) return 0;
    flock(fd, LOCK_UN);
    return close(fd) == 0;
}

void fnGetLargestCaptureSize(int *width, int *height)
{
    const char *size = getenv("ZENDENEX_CAPTURE_SIZE");
    if (!size || sscanf(size, "%dx%d", width, height) != 2) {
        *width = 2048;
        *height = 1536;
    }
}

/* Returns the path of the photo (UTF-16, freed by fnFreeMemory), or NULL when cancelled or
 * failed; a failure sets error_code and error_message (freed by LocalFree). */
void *fnCameraCapture(const char *initial_dir, const char *file_name, const char *title, int width, int height,
                      int64_t *result_code, uint64_t *error_code, void **error_message)
{
    const char *source = getenv("ZENDENEX_CAMERA_IMAGE");
    FILE *in = (source && *source) ? fopen(source, "rb") : NULL;
    if (!in) {
        *result_code = 1; /* S_FALSE: cancelled */
        return NULL;
    }
    char target[4096];
    snprintf(target, sizeof target, "%s/%s", initial_dir, file_name);
    for (char *p = target; *p; p++)
        if (*p == '\\') *p = '/';
    FILE *out = fopen(target, "wb");
    int failed = out == NULL;
    char buf[65536];
    size_t n;
    while (!failed && (n = fread(buf, 1, sizeof buf, in)) > 0)
        failed = fwrite(buf, 1, n, out) != n;
    fclose(in);
    if (out && fclose(out) != 0) failed = 1;
    if (failed) {
        *result_code = -1;
        *error_code = errno;
        *error_message = to_utf16(strerror(errno));
        return NULL;
    }
    *result_code = 0;
    return to_utf16(target);
}

void fnFreeMemory(void *p)
{
    free(p);
}
