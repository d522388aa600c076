/* Stand-in for the browser at Program.CHROME, not a browser: it starts Debian's chromium, which
   as root needs --no-sandbox, and stays its parent, so that Form1.killChrome, which kills the
   process at Program.CHROME, ends the browser too. */
#include <signal.h>
#include <sys/prctl.h>
#include <sys/wait.h>
#include <unistd.h>

int main(int argc, char *argv[])
{
    char *args[argc + 3];
    args[0] = "/usr/bin/chromium";
    args[1] = "--no-sandbox";
    args[2] = "--no-first-run";
    for (int i = 1; i <= argc; i++)
        args[i + 2] = argv[i];
    pid_t pid = fork();
    if (pid == 0) {
        prctl(PR_SET_PDEATHSIG, SIGKILL);
        execv(args[0], args);
        _exit(127);
    }
    int status;
    waitpid(pid, &status, 0);
    return WIFEXITED(status) ? WEXITSTATUS(status) : 1;
}
