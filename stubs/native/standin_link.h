/* Stand-in helper shared by the FTDI D2XX and VISA stand-ins: a loopback TCP link to a device
 * stand-in, with reads that wait up to a timeout and may come back short. */
#ifndef STANDIN_LINK_H
#define STANDIN_LINK_H

#include <arpa/inet.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

/* Connects to "host:port"; returns the socket or -1. */
static int link_connect(const char *address)
{
    char host[64];
    const char *colon = strrchr(address, ':');
    if (colon == NULL || colon - address >= (long)sizeof host) return -1;
    memcpy(host, address, colon - address);
    host[colon - address] = 0;
    struct sockaddr_in peer = { .sin_family = AF_INET, .sin_port = htons((unsigned short)atoi(colon + 1)) };
    if (inet_pton(AF_INET, host, &peer.sin_addr) != 1) return -1;
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    int one = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    if (connect(fd, (struct sockaddr *)&peer, sizeof peer) != 0) {
        close(fd);
        return -1;
    }
    return fd;
}

static long long link_now_ms(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return now.tv_sec * 1000LL + now.tv_nsec / 1000000;
}

/* Reads up to count bytes, waiting at most timeout_ms (negative: forever); returns the bytes read
 * or -1 when the link failed. */
static long link_read(int fd, unsigned char *buffer, unsigned long count, long timeout_ms)
{
    unsigned long done = 0;
    long long deadline = link_now_ms() + timeout_ms;
    while (done < count) {
        long wait = -1;
        if (timeout_ms >= 0) {
            wait = (long)(deadline - link_now_ms());
            if (wait < 0) break;
        }
        struct pollfd poller = { .fd = fd, .events = POLLIN };
        int ready = poll(&poller, 1, (int)wait);
        if (ready < 0) return -1;
        if (ready == 0) break;
        ssize_t got = recv(fd, buffer + done, count - done, 0);
        if (got <= 0) return -1;
        done += (unsigned long)got;
    }
    return (long)done;
}

static int link_write(int fd, const unsigned char *buffer, unsigned long count)
{
    unsigned long done = 0;
    while (done < count) {
        ssize_t sent = send(fd, buffer + done, count - done, MSG_NOSIGNAL);
        if (sent <= 0) return -1;
        done += (unsigned long)sent;
    }
    return 0;
}

static unsigned link_available(int fd)
{
    int count = 0;
    ioctl(fd, FIONREAD, &count);
    return (unsigned)count;
}

static void link_discard(int fd)
{
    unsigned char sink[256];
    unsigned count;
    while ((count = link_available(fd)) > 0) {
        recv(fd, sink, count < sizeof sink ? count : sizeof sink, 0);
    }
}

#endif
