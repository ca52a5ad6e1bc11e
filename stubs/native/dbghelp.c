/* Stand-in for the Windows system library dbghelp.dll (Mono maps "dbghelp.dll" to libdbghelp.so).
   Only MiniDumpWriteDump, the one function the code calls: it writes a dump of the given process into the given
   file, here an ELF core taken with gdb's gcore. Under Mono the process handle is of no use to native code, so the
   process is named by its id; the file handle a FileStream hands over is its file descriptor. */
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

int MiniDumpWriteDump(void *hProcess, int processId, void *hFile, int dumpType,
                      void *exceptionParam, void *userStreamParam, void *callbackParam)
{
    int fd = (int)(long)hFile, ok = 0, core;
    struct stat st;
    char dir[4096], prefix[4200], path[4300], pid[16], buf[65536];
    const char *tmp = getenv("TMPDIR");
    posix_spawn_file_actions_t actions;
    pid_t child;
    ssize_t n;

    if (processId <= 0 || fstat(fd, &st) != 0)
        return 0;
    snprintf(dir, sizeof dir, "%s/minidumpXXXXXX", tmp && *tmp ? tmp : "/tmp");
    if (!mkdtemp(dir))
        return 0;
    snprintf(prefix, sizeof prefix, "%s/core", dir);
    snprintf(path, sizeof path, "%s.%d", prefix, processId);
    snprintf(pid, sizeof pid, "%d", processId);

    /* gcore attaches from a child process, stops the dumped process while it copies it, and detaches. */
    char *argv[] = { "gcore", "-o", prefix, pid, NULL };
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 2, "/dev/null", O_WRONLY, 0);
    if (posix_spawnp(&child, "gcore", &actions, NULL, argv, environ) == 0) {
        /* Should the runtime reap the child itself (ECHILD), gcore has ended too: the core file tells how it went. */
        while (waitpid(child, NULL, 0) < 0 && errno == EINTR)
            ;
        core = open(path, O_RDONLY);
        if (core >= 0) {
            ok = 1;
            while (ok && (n = read(core, buf, sizeof buf)) != 0) {
                if (n < 0) {
                    ok = errno == EINTR;
                    continue;
                }
                for (ssize_t off = 0, w; ok && off < n; off += w > 0 ? w : 0)
                    if ((w = write(fd, buf + off, n - off)) <= 0)
                        ok = w < 0 && errno == EINTR;
            }
            close(core);
        }
    }
    posix_spawn_file_actions_destroy(&actions);
    unlink(path);
    rmdir(dir);
    return ok;
}
