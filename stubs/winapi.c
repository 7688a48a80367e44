/* Stand-in for the Win32 calls that Visicall makes (kernel32, Wtsapi32, advapi32), for Mono on
 * Linux. It has one session, the console's; the process it creates runs the command line through
 * /bin/sh -c, with stubs/explorer standing in for the Windows shell. */
#include <pthread.h>
#include <spawn.h>
#include <stdint.h>
#include <sys/wait.h>

extern char **environ;

#define CONSOLE_SESSION 1

typedef struct
{
    void *hProcess;
    void *hThread;
    int dwProcessID;
    int dwThreadID;
} PROCESS_INFORMATION;

/* Waits for the child so that it leaves no zombie: Mono does not reap it. */
static void *reap(void *pid)
{
    waitpid((pid_t)(intptr_t)pid, 0, 0);
    return 0;
}

int CloseHandle(void *handle)
{
    return handle != 0;
}

unsigned int WTSGetActiveConsoleSessionId(void)
{
    return CONSOLE_SESSION;
}

unsigned int WTSQueryUserToken(unsigned int sessionId, void **token)
{
    if (sessionId != CONSOLE_SESSION)
        return 0;
    *token = (void *)(intptr_t)sessionId;
    return 1;
}

int CreateProcessAsUserW(void *token, const char *applicationName, const char *commandLine,
                         void *processAttributes, void *threadAttributes, int inheritHandles,
                         int creationFlags, void *environment, const char *currentDirectory,
                         void *startupInfo, PROCESS_INFORMATION *processInformation)
{
    char *argv[] = { "sh", "-c", (char *)commandLine, 0 };
    pid_t pid;
    pthread_t reaper;

    if (token == 0 || commandLine == 0 || posix_spawn(&pid, "/bin/sh", 0, 0, argv, environ) != 0)
        return 0;
    processInformation->dwProcessID = pid;
    if (pthread_create(&reaper, 0, reap, (void *)(intptr_t)pid) == 0)
        pthread_detach(reaper);
    return 1;
}
