/* Stand-in for the application ape.exe: a native program that only runs until it is ended. */
#include <unistd.h>

int main(void)
{
    for (;;)
        pause();
}
