/* Stand-in for Windows' winmm audio output device (waveOut), for machines without it: the six
 * functions V1AudioMixer imports. A written buffer counts as played once its play time at the
 * opened format has passed; then WHDR_DONE is set in its header. Where WINMM_STANDIN_OUT names a
 * file when the device is opened, each played buffer's PCM is appended to it. */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#define WHDR_DONE 0x1
#define WHDR_PREPARED 0x2
#define WHDR_INQUEUE 0x10

#pragma pack(push, 2)
typedef struct {
    uint16_t wFormatTag, nChannels;
    uint32_t nSamplesPerSec, nAvgBytesPerSec;
    uint16_t nBlockAlign, wBitsPerSample, cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct WAVEHDR {
    char *lpData;
    uint32_t dwBufferLength, dwBytesRecorded;
    intptr_t dwUser;
    uint32_t dwFlags, dwLoops;
    struct WAVEHDR *lpNext;
    intptr_t reserved; /* the time, in ns, at which the buffer has played */
} WAVEHDR;

typedef struct {
    WAVEFORMATEX format;
    FILE *out;
    WAVEHDR *head, *tail;
    int64_t playedUntil;
    int closing;
    pthread_mutex_t lock;
    pthread_cond_t changed;
    pthread_t thread;
} Device;

static int64_t now_ns(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (int64_t)t.tv_sec * 1000000000 + t.tv_nsec;
}

/* Plays the queue: each buffer in turn, once its time has come. */
static void *play(void *arg)
{
    Device *d = arg;
    pthread_mutex_lock(&d->lock);
    while (!d->closing) {
        if (!d->head) { pthread_cond_wait(&d->changed, &d->lock); continue; }
        int64_t due = d->head->reserved;
        if (now_ns() < due) {
            struct timespec t = { due / 1000000000, due % 1000000000 };
            pthread_cond_timedwait(&d->changed, &d->lock, &t);
            continue;
        }
        WAVEHDR *h = d->head;
        d->head = h->lpNext;
        if (!d->head) d->tail = NULL;
        if (d->out) { fwrite(h->lpData, 1, h->dwBufferLength, d->out); fflush(d->out); }
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    }
    pthread_mutex_unlock(&d->lock);
    return NULL;
}

int waveOutOpen(Device **handle, uint32_t device, const WAVEFORMATEX *format, intptr_t callback, intptr_t instance, uint32_t flags)
{
    Device *d = calloc(1, sizeof *d);
    d->format = *format;
    const char *out = getenv("WINMM_STANDIN_OUT");
    if (out && *out) d->out = fopen(out, "ab");
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&d->changed, &attr);
    pthread_mutex_init(&d->lock, NULL);
    pthread_create(&d->thread, NULL, play, d);
    *handle = d;
    return 0;
}

int waveOutPrepareHeader(Device *d, WAVEHDR *h, uint32_t size)
{
    h->dwFlags |= WHDR_PREPARED;
    return 0;
}

int waveOutUnprepareHeader(Device *d, WAVEHDR *h, uint32_t size)
{
    h->dwFlags &= ~WHDR_PREPARED;
    return 0;
}

int waveOutWrite(Device *d, WAVEHDR *h, uint32_t size)
{
    pthread_mutex_lock(&d->lock);
    int64_t start = d->playedUntil > now_ns() ? d->playedUntil : now_ns();
    d->playedUntil = start + (int64_t)h->dwBufferLength * 1000000000 / d->format.nAvgBytesPerSec;
    h->reserved = d->playedUntil;
    h->lpNext = NULL;
    h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    if (d->tail) d->tail->lpNext = h; else d->head = h;
    d->tail = h;
    pthread_cond_signal(&d->changed);
    pthread_mutex_unlock(&d->lock);
    return 0;
}

/* Stops playback: every queued buffer comes back marked done, unplayed. */
int waveOutReset(Device *d)
{
    pthread_mutex_lock(&d->lock);
    for (WAVEHDR *h = d->head; h; h = h->lpNext) h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
    d->head = d->tail = NULL;
    d->playedUntil = 0;
    pthread_mutex_unlock(&d->lock);
    return 0;
}

int waveOutClose(Device *d)
{
    pthread_mutex_lock(&d->lock);
    d->closing = 1;
    pthread_cond_signal(&d->changed);
    pthread_mutex_unlock(&d->lock);
    pthread_join(d->thread, NULL);
    if (d->out) fclose(d->out);
    pthread_cond_destroy(&d->changed);
    pthread_mutex_destroy(&d->lock);
    free(d);
    return 0;
}
