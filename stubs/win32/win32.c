/*
 * Stand-in for the Win32 functions the programs call (user32, kernel32, wtsapi32, advapi32,
 * userenv, wininet), which do not exist here. Mono maps those DLLs to this library through the
 * <dllmap> entries of the programs' .config files. Each function does the nearest thing this
 * machine offers:
 * - FindWindow: the taskbar is there when a graphical session is (DISPLAY or WAYLAND_DISPLAY).
 * - GetLastInputInfo: the last input is the newest access to a terminal (/dev/pts, /dev/tty*).
 * - Sessions and tokens: the console user is the first user logged in (utmp), else the caller;
 *   a token is that user's id, the session's domain is the host name.
 * - CreateProcessAsUser starts the program as that user (".exe" programs under mono); process
 *   handles are process ids; WaitForSingleObject and TerminateProcess act on them.
 * - Service control manager: a service is a file <name>.service (its command line) in
 *   STRATUS_SCM_DIR (default /var/lib/stratus-scm); it runs under mono-service, whose lock file
 *   <name>.lock there holds its process id.
 * - Wow64 redirection and InternetSetOption: nothing to do here; they succeed.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pwd.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>
#include <utmp.h>

#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 0x102
#define SERVICE_STOPPED 1
#define SERVICE_STOP_PENDING 3
#define SERVICE_RUNNING 4
#define SERVICE_CONTROL_STOP 1
#define WTS_USER_NAME 5
#define WTS_DOMAIN_NAME 7

typedef struct { uint32_t cbSize; uint32_t dwTime; } LASTINPUTINFO;
typedef struct { int ServiceType, CurrentState, ControlsAccepted, Win32ExitCode, ServiceSpecificExitCode, CheckPoint, WaitHint; } SERVICE_STATUS;
typedef struct { void *hProcess; void *hThread; int dwProcessId; int dwThreadId; } PROCESS_INFORMATION;

static long long monotonic_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* user32 */

void *FindWindow(const char *class_name, const char *window_name)
{
    (void)class_name; (void)window_name;
    const char *display = getenv("DISPLAY"), *wayland = getenv("WAYLAND_DISPLAY");
    return ((display && *display) || (wayland && *wayland)) ? (void *)1 : NULL;
}

static void newest_access(const char *folder, const char *prefix, time_t *newest)
{
    DIR *dir = opendir(folder);
    struct dirent *entry;
    char path[PATH_MAX];
    struct stat info;
    if (dir == NULL)
        return;
    while ((entry = readdir(dir)) != NULL) {
        if (strncmp(entry->d_name, prefix, strlen(prefix)) != 0)
            continue;
        snprintf(path, sizeof path, "%s/%s", folder, entry->d_name);
        if (stat(path, &info) == 0 && info.st_atime > *newest)
            *newest = info.st_atime;
    }
    closedir(dir);
}

int GetLastInputInfo(LASTINPUTINFO *info)
{
    time_t newest = 0, now = time(NULL);
    long long idle_ms;
    newest_access("/dev/pts", "", &newest);
    newest_access("/dev", "tty", &newest);
    idle_ms = newest == 0 || newest > now ? 0 : (long long)(now - newest) * 1000;
    info->dwTime = (uint32_t)(monotonic_ms() - idle_ms);
    return 1;
}

/* kernel32 */

int Wow64DisableWow64FsRedirection(void **old_value) { if (old_value) *old_value = NULL; return 1; }
int Wow64RevertWow64FsRedirection(void *old_value) { (void)old_value; return 1; }
int CloseHandle(void *handle) { (void)handle; return 1; }

/* The console user: the first user with a login (utmp), else the caller. */
static uid_t console_user(void)
{
    struct utmp *entry;
    uid_t uid = getuid();
    setutent();
    while ((entry = getutent()) != NULL) {
        if (entry->ut_type == USER_PROCESS) {
            struct passwd *user = getpwnam(entry->ut_user);
            if (user != NULL) {
                uid = user->pw_uid;
                break;
            }
        }
    }
    endutent();
    return uid;
}

unsigned int WTSGetActiveConsoleSessionId(void) { return 1; }

unsigned int WaitForSingleObject(void *handle, unsigned int ms)
{
    pid_t pid = (pid_t)(intptr_t)handle;
    long long deadline = monotonic_ms() + ms;
    for (;;) {
        int status;
        pid_t done = waitpid(pid, &status, WNOHANG);
        if (done == pid || (done < 0 && (errno == ECHILD ? kill(pid, 0) != 0 : 1)))
            return WAIT_OBJECT_0;
        if (ms != 0xFFFFFFFF && monotonic_ms() >= deadline)
            return WAIT_TIMEOUT;
        usleep(50000);
    }
}

int TerminateProcess(void *handle, unsigned int exit_code)
{
    (void)exit_code;
    return kill((pid_t)(intptr_t)handle, SIGKILL) == 0;
}

/* wtsapi32 */

int WTSQueryUserToken(unsigned int session, void **token)
{
    (void)session;
    *token = (void *)(intptr_t)(console_user() + 1);
    return 1;
}

int WTSQuerySessionInformation(void *server, unsigned int session, int info_class, char **buffer, unsigned int *bytes)
{
    char host[256] = "";
    struct passwd *user;
    (void)server; (void)session;
    if (info_class == WTS_USER_NAME) {
        user = getpwuid(console_user());
        *buffer = strdup(user ? user->pw_name : "");
    } else if (info_class == WTS_DOMAIN_NAME) {
        gethostname(host, sizeof host - 1);
        *buffer = strdup(host);
    } else {
        return 0;
    }
    *bytes = (unsigned int)strlen(*buffer) + 1;
    return 1;
}

void WTSFreeMemory(void *memory) { free(memory); }

/* userenv */

int CreateEnvironmentBlock(void **environment, void *token, int inherit)
{
    (void)token; (void)inherit;
    *environment = (void *)environ;
    return 1;
}

int DestroyEnvironmentBlock(void *environment) { (void)environment; return 1; }

/* advapi32: tokens and processes */

int DuplicateTokenEx(void *existing, int access, void *attributes, int level, int type, void **duplicate)
{
    (void)access; (void)attributes; (void)level; (void)type;
    *duplicate = existing;
    return 1;
}

/* Splits a Windows command line ("quoted parts" and bare words) into arguments. */
static int split_command_line(const char *line, char **argv, int max)
{
    int argc = 0;
    static char copy[8192];
    char *out = copy;
    snprintf(copy, sizeof copy, "%s", line);
    const char *p = line;
    while (*p && argc < max - 1) {
        while (*p == ' ')
            p++;
        if (!*p)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*p && (quoted || *p != ' ')) {
            if (*p == '"')
                quoted = !quoted;
            else
                *out++ = *p;
            p++;
        }
        *out++ = '\0';
    }
    argv[argc] = NULL;
    return argc;
}

static pid_t spawn(char **argv, uid_t uid, const char *directory)
{
    pid_t pid = fork();
    if (pid == 0) {
        char *program[66];
        int i, n = 0;
        setsid();
        if (directory != NULL && *directory)
            if (chdir(directory) != 0) _exit(127);
        if (uid != getuid() && setuid(uid) != 0)
            _exit(126);
        size_t length = strlen(argv[0]);
        if (length > 4 && strcasecmp(argv[0] + length - 4, ".exe") == 0)
            program[n++] = "mono";
        for (i = 0; argv[i] != NULL && n < 65; i++)
            program[n++] = argv[i];
        program[n] = NULL;
        execvp(program[0], program);
        _exit(127);
    }
    return pid;
}

int CreateProcessAsUser(void *token, const char *application, const char *command_line, void *process_attributes,
                        void *thread_attributes, int inherit, int flags, void *environment, const char *directory,
                        void *startup_info, PROCESS_INFORMATION *information)
{
    char *argv[64];
    (void)application; (void)process_attributes; (void)thread_attributes; (void)inherit; (void)flags;
    (void)environment; (void)startup_info;
    if (split_command_line(command_line, argv, 64) == 0)
        return 0;
    pid_t pid = spawn(argv, (uid_t)((intptr_t)token - 1), directory);
    if (pid < 0)
        return 0;
    information->hProcess = (void *)(intptr_t)pid;
    information->hThread = NULL;
    information->dwProcessId = pid;
    information->dwThreadId = 0;
    return 1;
}

/* advapi32: service control manager */

static const char *scm_folder(void)
{
    const char *folder = getenv("STRATUS_SCM_DIR");
    folder = folder && *folder ? folder : "/var/lib/stratus-scm";
    mkdir(folder, 0755);
    return folder;
}

static void scm_path(char *path, size_t size, const char *name, const char *suffix)
{
    snprintf(path, size, "%s/%s.%s", scm_folder(), name, suffix);
}

void *OpenSCManager(const char *machine, const char *database, int access)
{
    (void)machine; (void)database; (void)access;
    return (void *)1;
}

void *OpenService(void *manager, const char *name, int desired_access)
{
    char path[PATH_MAX];
    (void)manager; (void)desired_access;
    scm_path(path, sizeof path, name, "service");
    return access(path, F_OK) == 0 ? strdup(name) : NULL;
}

void *CreateService(void *manager, const char *name, const char *display_name, int access, int type, int start_type,
                    int error_control, const char *binary_path, const char *group, void *tag, const char *dependencies,
                    const char *user, const char *password)
{
    char path[PATH_MAX];
    FILE *file;
    (void)manager; (void)display_name; (void)access; (void)type; (void)start_type; (void)error_control;
    (void)group; (void)tag; (void)dependencies; (void)user; (void)password;
    scm_path(path, sizeof path, name, "service");
    if ((file = fopen(path, "w")) == NULL)
        return NULL;
    fprintf(file, "%s\n", binary_path);
    fclose(file);
    return strdup(name);
}

static pid_t service_pid(const char *name)
{
    char path[PATH_MAX];
    FILE *file;
    int pid = 0;
    scm_path(path, sizeof path, name, "lock");
    if ((file = fopen(path, "r")) == NULL)
        return 0;
    if (fscanf(file, "%d", &pid) != 1)
        pid = 0;
    fclose(file);
    return pid > 0 && kill(pid, 0) == 0 ? pid : 0;
}

int StartService(void *service, int count, const char **arguments)
{
    char path[PATH_MAX], command[4096] = "", lock[PATH_MAX + 8], directory[PATH_MAX + 8];
    char *argv[64], *program[70];
    FILE *file;
    int n = 0, i;
    (void)count; (void)arguments;
    scm_path(path, sizeof path, service, "service");
    if ((file = fopen(path, "r")) == NULL)
        return 0;
    if (fgets(command, sizeof command, file) == NULL) command[0] = '\0';
    fclose(file);
    command[strcspn(command, "\n")] = '\0';
    if (split_command_line(command, argv, 64) == 0)
        return 0;
    scm_path(path, sizeof path, service, "lock");
    snprintf(lock, sizeof lock, "-l:%s", path);
    snprintf(directory, sizeof directory, "-d:%s", argv[0]);
    if (strrchr(directory, '/') != NULL)
        *strrchr(directory, '/') = '\0';
    else
        snprintf(directory, sizeof directory, "-d:.");
    program[n++] = "mono-service";
    program[n++] = lock;
    program[n++] = directory;
    for (i = 0; argv[i] != NULL && n < 69; i++)
        program[n++] = argv[i];
    program[n] = NULL;
    pid_t pid = fork();
    if (pid == 0) {
        execvp(program[0], program);
        _exit(127);
    }
    return pid > 0 && waitpid(pid, NULL, 0) == pid;
}

int QueryServiceStatus(void *service, SERVICE_STATUS *status)
{
    memset(status, 0, sizeof *status);
    status->CurrentState = service_pid(service) ? SERVICE_RUNNING : SERVICE_STOPPED;
    return 1;
}

int ControlService(void *service, int control, SERVICE_STATUS *status)
{
    pid_t pid = service_pid(service);
    QueryServiceStatus(service, status);
    if (control != SERVICE_CONTROL_STOP || pid == 0)
        return 0;
    kill(pid, SIGTERM);
    status->CurrentState = SERVICE_STOP_PENDING;
    return 1;
}

int DeleteService(void *service)
{
    char path[PATH_MAX];
    scm_path(path, sizeof path, service, "service");
    return unlink(path) == 0;
}

int CloseServiceHandle(void *handle)
{
    if (handle != (void *)1)
        free(handle);
    return 1;
}

/* wininet */

int InternetSetOption(void *internet, unsigned int option, void *buffer, unsigned int length)
{
    (void)internet; (void)option; (void)buffer; (void)length;
    return 1;
}
