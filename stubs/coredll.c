/* Stand-in for coredll.dll, the Windows Mobile system library, on Linux: the calls that
 * zendeNex and pelvaRel declare for it. The registry is kept in files under the folder named by
 * ZENDENEX_REGISTRY (default ~/.zendenex-registry): a key is a folder, a value a file holding its
 * type (4 bytes) and its data. Built as libcoredll.so and libCoreDll.so. */
#define _XOPEN_SOURCE 700
#define _DEFAULT_SOURCE
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <ftw.h>

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2
#define MAX_KEYS 256

/* The last error is errno, which the runtime saves after each call (SetLastError). */
#define last_error errno
static char *open_keys[MAX_KEYS];   /* handle - 1 -> folder of an open key */

static void registry_root(char *buf, size_t size)
{
    const char *dir = getenv("ZENDENEX_REGISTRY");
    if (dir && *dir)
        snprintf(buf, size, "%s", dir);
    else
        snprintf(buf, size, "%s/.zendenex-registry", getenv("HOME") ? getenv("HOME") : "/tmp");
}

/* Folder of sub key under an open key or a root key (HKEY_* values). */
static int key_path(uint32_t hkey, const char *sub, char *buf, size_t size)
{
    char base[4096];
    if (hkey >= 0x80000000u && hkey <= 0x80000003u) {
        char root[4000];
        registry_root(root, sizeof root);
        snprintf(base, sizeof base, "%s/%u", root, hkey - 0x80000000u);
    } else if (hkey >= 1 && hkey <= MAX_KEYS && open_keys[hkey - 1]) {
        snprintf(base, sizeof base, "%s", open_keys[hkey - 1]);
    } else {
        return ERROR_INVALID_HANDLE;
    }
    snprintf(buf, size, "%s/%s", base, sub ? sub : "");
    for (char *p = buf; *p; p++)
        if (*p == '\\') *p = '/';
    return 0;
}

static int mkdirs(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p != '/') continue;
        *p = 0;
        int rc = mkdir(path, 0755);
        *p = '/';
        if (rc != 0 && errno != EEXIST) return -1;
    }
    return (mkdir(path, 0755) != 0 && errno != EEXIST) ? -1 : 0;
}

static uint32_t new_handle(const char *path)
{
    for (int i = 0; i < MAX_KEYS; i++)
        if (!open_keys[i]) { open_keys[i] = strdup(path); return i + 1; }
    return 0;
}

int RegCreateKeyEx(uint32_t hkey, const char *sub, uint32_t reserved, const char *cls, uint32_t options,
                   uint32_t sam, uint32_t sec, uint32_t *result, uint32_t *disposition)
{
    char path[4096];
    struct stat st;
    int rc = key_path(hkey, sub, path, sizeof path);
    if (rc) return last_error = rc;
    int existed = stat(path, &st) == 0 && S_ISDIR(st.st_mode);
    if (!existed && mkdirs(path) != 0) return last_error = errno;
    *result = new_handle(path);
    *disposition = existed ? REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY;
    return 0;
}

int RegOpenKeyEx(uint32_t hkey, const char *sub, int options, int sam, uint32_t *result)
{
    char path[4096];
    struct stat st;
    int rc = key_path(hkey, sub, path, sizeof path);
    if (rc) return last_error = rc;
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return last_error = ERROR_FILE_NOT_FOUND;
    *result = new_handle(path);
    return 0;
}

int RegCloseKey(uint32_t hkey)
{
    if (hkey < 1 || hkey > MAX_KEYS || !open_keys[hkey - 1]) return last_error = ERROR_INVALID_HANDLE;
    free(open_keys[hkey - 1]);
    open_keys[hkey - 1] = NULL;
    return 0;
}

int RegQueryValueEx(uint32_t hkey, const char *name, int reserved, int *type, unsigned char *data, int *size)
{
    char path[4096];
    int rc = key_path(hkey, name, path, sizeof path);
    if (rc) return last_error = rc;
    FILE *f = fopen(path, "rb");
    if (!f) return last_error = ERROR_FILE_NOT_FOUND;
    int32_t t = 0;
    if (fread(&t, 4, 1, f) != 1) t = 0;
    fseek(f, 0, SEEK_END);
    int len = (int)ftell(f) - 4;
    if (len < 0) len = 0;
    if (type) *type = t;
    if (data) {
        fseek(f, 4, SEEK_SET);
        int n = len < *size ? len : *size;
        if ((int)fread(data, 1, n, f) != n) n = 0;
    }
    *size = len;
    fclose(f);
    return 0;
}

int RegSetValueEx(uint32_t hkey, const char *name, int reserved, int type, const unsigned char *data, int size)
{
    char path[4096];
    int rc = key_path(hkey, name, path, sizeof path);
    if (rc) return last_error = rc;
    FILE *f = fopen(path, "wb");
    if (!f) return last_error = errno;
    int32_t t = type;
    fwrite(&t, 4, 1, f);
    if (size > 0) fwrite(data, 1, size, f);
    fclose(f);
    return 0;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

int RegDeleteKey(uint32_t hkey, const char *sub)
{
    char path[4096];
    struct stat st;
    int rc = key_path(hkey, sub, path, sizeof path);
    if (rc) return last_error = rc;
    if (stat(path, &st) != 0) return last_error = ERROR_FILE_NOT_FOUND;
    return nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS) == 0 ? 0 : (last_error = errno);
}

int RegDeleteValue(uint32_t hkey, const char *name)
{
    char path[4096];
    int rc = key_path(hkey, name, path, sizeof path);
    if (rc) return last_error = rc;
    return unlink(path) == 0 ? 0 : (last_error = ERROR_FILE_NOT_FOUND);
}

/* SPI_GETPLATFORMTYPE (257) and SPI_GETOEMINFO (258), from ZENDENEX_PLATFORM and ZENDENEX_OEM. */
int SystemParametersInfo(uint32_t action, uint32_t size_in_bytes, char *buf, int update)
{
    const char *value;
    if (action == 258)
        value = getenv("ZENDENEX_OEM") ? getenv("ZENDENEX_OEM") : "Stand-in Phone";
    else if (action == 257)
        value = getenv("ZENDENEX_PLATFORM") ? getenv("ZENDENEX_PLATFORM") : "PocketPC";
    else {
        last_error = ERROR_INVALID_PARAMETER;
        return 0;
    }
    snprintf(buf, size_in_bytes / 2, "%s", value);
    return 1;
}

int GetLastError(void)
{
    return last_error;
}

/* Allocates the UTF-16 text of an error code (strerror); LocalFree frees it. */
uint32_t FormatMessage(uint32_t flags, void *source, uint32_t id, uint32_t lang, uint16_t **buffer, uint32_t size, void *args)
{
    const char *text = strerror((int)id);
    size_t n = strlen(text);
    uint16_t *w = malloc((n + 1) * 2);
    if (!w) return 0;
    for (size_t i = 0; i <= n; i++) w[i] = (unsigned char)text[i];
    *buffer = w;
    return (uint32_t)n;
}

void *LocalFree(void *p)
{
    free(p);
    return NULL;
}

typedef struct { void *hProcess; void *hThread; int32_t ProcessId; int32_t ThreadId; } PROCESS_INFORMATION;

/* Starts image (a .exe) under mono with the arguments of cmd_line, without waiting for it. */
int CreateProcess(const char *image, const char *cmd_line, void *pa, void *ta, int inherit, int flags,
                  void *env, void *dir, void *si, PROCESS_INFORMATION *pi)
{
    char *path = strdup(image ? image : "");
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    if (access(path, R_OK) != 0) {
        last_error = ERROR_FILE_NOT_FOUND;
        free(path);
        return 0;
    }
    /* Split the command line: blanks separate, double quotes group, \" is a quote. */
    char *args = strdup(cmd_line ? cmd_line : "");
    char *argv[128];
    int argc = 0;
    argv[argc++] = "mono";
    argv[argc++] = path;
    char *in = args, *out = args;
    while (*in && argc < 127) {
        while (*in == ' ' || *in == '\t') in++;
        if (!*in) break;
        argv[argc++] = out;
        int quoted = 0;
        while (*in && (quoted || (*in != ' ' && *in != '\t'))) {
            if (*in == '\\' && in[1] == '"') { *out++ = '"'; in += 2; }
            else if (*in == '"') { quoted = !quoted; in++; }
            else *out++ = *in++;
        }
        if (*in) in++;
        *out++ = 0;
    }
    argv[argc] = NULL;

    int pipefd[2];
    if (pipe(pipefd) != 0) { last_error = errno; return 0; }
    pid_t child = fork();
    if (child == 0) {
        /* The middle process exits at once, so the started program is never left a zombie. */
        pid_t grandchild = fork();
        if (grandchild == 0) {
            close(pipefd[0]);
            close(pipefd[1]);
            setsid();
            execvp("mono", argv);
            _exit(127);
        }
        write(pipefd[1], &grandchild, sizeof grandchild);
        _exit(0);
    }
    close(pipefd[1]);
    pid_t pid = -1;
    if (read(pipefd[0], &pid, sizeof pid) != sizeof pid) pid = -1;
    close(pipefd[0]);
    waitpid(child, NULL, 0);
    free(path);
    free(args);
    if (pid <= 0) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    if (pi) {
        pi->hProcess = (void *)(intptr_t)pid;
        pi->hThread = (void *)(intptr_t)pid;
        pi->ProcessId = pid;
        pi->ThreadId = pid;
    }
    return 1;
}

/* The process's handles are its pid, which holds nothing to release. */
int CloseHandle(void *handle)
{
    return 1;
}

/* Windows: a plain stand-in with one window handle; every call succeeds. */
void *GetActiveWindow(void) { return (void *)1; }
void *GetForegroundWindow(void) { return (void *)1; }
void *SetActiveWindow(void *hwnd) { return (void *)1; }
int SetForegroundWindow(void *hwnd) { return 1; }
void *SetParent(void *child, void *parent) { return (void *)1; }
void *GetWindow(void *hwnd, uint32_t cmd) { return (void *)1; }

int GetDeviceCaps(void *hdc, int index)
{
    return 96;
}

int QueryPerformanceFrequency(int64_t *freq)
{
    *freq = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

/* The display's orientation: CDS_TEST reads it into the DEVMODE, any other call sets it. */
#define CDS_TEST 0x00000002
#define DM_DISPLAYORIENTATION 0x00800000
static int32_t display_orientation = 0;

int ChangeDisplaySettingsEx(const char *device, unsigned char *devmode, void *hwnd, uint32_t flags, void *param)
{
    int32_t fields, *orientation = (int32_t *)(devmode + 124);
    memcpy(&fields, devmode + 40, 4);
    if (!(fields & DM_DISPLAYORIENTATION)) return -2; /* DISP_CHANGE_BADMODE */
    if (flags & CDS_TEST)
        *orientation = display_orientation;
    else
        display_orientation = *orientation;
    return 0;
}
