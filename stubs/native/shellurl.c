/* Stand-in for Windows' web address association under Mono 6.8: Process.Start of a URL first
   tries the URL as a program file and, when that fails, never goes on to xdg-open. Preloaded by
   stubs/windows-env, this makes such a path (".../http://...") pass Mono's file checks and runs
   xdg-open with the address instead. It also hands Mono a managed program started by a Windows
   path (".../net48\ZEROSystem.exe") by its Linux path, since Mono takes what stands before the
   last '/' as the program's folder. Any other start is left alone. Built into libshellurl.so. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *web_address(const char *path)
{
    const char *found = path ? strstr(path, "/http:/") : NULL;
    if (!found && path)
        found = strstr(path, "/https:/");
    return found ? found + 1 : NULL;
}

int access(const char *path, int mode)
{
    static int (*real)(const char *, int);
    if (web_address(path))
        return 0;
    if (!real)
        real = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    return real(path, mode);
}

int stat(const char *path, struct stat *buf)
{
    static int (*real)(const char *, struct stat *);
    if (web_address(path)) {
        memset(buf, 0, sizeof *buf);
        buf->st_mode = S_IFREG | 0755;
        return 0;
    }
    if (!real)
        real = (int (*)(const char *, struct stat *))dlsym(RTLD_NEXT, "stat");
    return real(path, buf);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real)(const char *, char *const[], char *const[]);
    const char *address = web_address(path);
    if (address) {
        char *const open_argv[] = { "xdg-open", (char *)address, NULL };
        return execvpe("xdg-open", open_argv, envp);
    }
    if (!real)
        real = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    const char *program = strrchr(path, '/');
    if (strncmp(program ? program + 1 : path, "mono", 4) == 0) {
        for (int i = 1; argv[i]; i++) {
            char unix_path[PATH_MAX];
            if (!strchr(argv[i], '\\') || strlen(argv[i]) >= sizeof unix_path)
                continue;
            strcpy(unix_path, argv[i]);
            for (char *c = unix_path; *c; c++)
                if (*c == '\\')
                    *c = '/';
            if (access(unix_path, F_OK) == 0)
                strcpy(argv[i], unix_path);
        }
    }
    return real(path, argv, envp);
}
