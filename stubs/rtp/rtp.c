/* Stand-in for the vendor's native RTP module (librtp): H.264 over RTP/UDP (RFC 6184), no RTCP. */
#include <arpa/inet.h>
#include <netdb.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

#define MTU 1400
#define PT_VIDEO 96
#define PT_AUDIO 97

/* Layouts match RtpTransmitterSetting, RtpTransmitInformation and RtpTransmitterCallbacks (C#). */
#pragma pack(push, 4)
typedef struct {
    char address[50];
    int bit_rate, is_multicast;
    int video_rtp_port, video_rtcp_port, video_ssrc;
    int audio_rtp_port, audio_rtcp_port, audio_ssrc;
    int local_ports[4];
    char cname[64];
    int av_mode, qos_mode, log_level, test_mode;
} rtp_setting;

typedef struct {
    int send_rate, fec_parity_rate, arq_retry_rate, arq_target_rate, rtt;
    float loss, network_loss, send_loss, frame_rate;
} rtp_transmit_info;

typedef struct {
    void (*request_update_bit_rate)(int, void *);
    void (*request_publish_iframe)(void *);
    void (*notify_receive_info)(void *, void *);
    void (*notify_transmit_info)(rtp_transmit_info *, void *);
    void (*notify_media_status)(int, void *);
    void (*request_new_credencial)(int, void *, void *);
    void *arg;
} rtp_callbacks;
#pragma pack(pop)

typedef struct { int fd; uint32_t ssrc; uint16_t seq; } stream;

typedef struct {
    pthread_mutex_t lock;
    rtp_callbacks cb;
    rtp_setting set;
    stream video, audio;
    struct timespec since;       /* statistics of the current period */
    long bytes, packets, sent;
    int frames;
} rtp_transmitter;

static int aim(int fd, const char *address, int port)
{
    struct addrinfo hint = { .ai_family = AF_INET, .ai_socktype = SOCK_DGRAM }, *ai;
    if (port <= 0 || port > 65535 || getaddrinfo(address, NULL, &hint, &ai) != 0) return -1;
    ((struct sockaddr_in *)ai->ai_addr)->sin_port = htons(port);
    int r = connect(fd, ai->ai_addr, ai->ai_addrlen);
    freeaddrinfo(ai);
    return r;
}

static int open_stream(stream *s, const char *address, int port, int ssrc)
{
    s->ssrc = (uint32_t)ssrc;
    s->fd = socket(AF_INET, SOCK_DGRAM, 0);
    if (s->fd >= 0 && aim(s->fd, address, port) == 0) return 0;
    if (s->fd >= 0) close(s->fd);
    s->fd = -1;
    return -1;
}

static void close_stream(stream *s) { if (s->fd >= 0) close(s->fd); s->fd = -1; }

static void send_packet(rtp_transmitter *t, stream *s, int pt, int marker, uint32_t ts,
                        const uint8_t *head, int hlen, const uint8_t *p, int len)
{
    uint8_t b[12 + 2 + MTU];
    uint8_t *pkt = 12 + hlen + len <= (int)sizeof b ? b : malloc(12 + hlen + len);
    if (!pkt) return;
    pkt[0] = 0x80;
    pkt[1] = (uint8_t)((marker ? 0x80 : 0) | pt);
    pkt[2] = s->seq >> 8; pkt[3] = s->seq & 0xff; s->seq++;
    for (int i = 0; i < 4; i++) { pkt[4 + i] = ts >> (24 - 8 * i); pkt[8 + i] = s->ssrc >> (24 - 8 * i); }
    memcpy(pkt + 12, head, hlen);
    memcpy(pkt + 12 + hlen, p, len);
    if (send(s->fd, pkt, 12 + hlen + len, 0) > 0) { t->bytes += 12 + hlen + len; t->sent++; }
    t->packets++;
    if (pkt != b) free(pkt);
}

/* One NAL unit: a single packet, or FU-A fragments when it is larger than the MTU. */
static void send_nal(rtp_transmitter *t, const uint8_t *nal, int len, uint32_t ts, int last)
{
    if (len <= MTU) { send_packet(t, &t->video, PT_VIDEO, last, ts, NULL, 0, nal, len); return; }
    uint8_t fu[2] = { (uint8_t)((nal[0] & 0xe0) | 28), (uint8_t)((nal[0] & 0x1f) | 0x80) };
    for (int off = 1; off < len; off += MTU - 2) {
        int n = len - off < MTU - 2 ? len - off : MTU - 2, end = off + n == len;
        if (end) fu[1] |= 0x40;
        send_packet(t, &t->video, PT_VIDEO, last && end, ts, fu, 2, nal + off, n);
        fu[1] &= 0x7f;
    }
}

static int start_code(const uint8_t *d, int i, int n) { return i + 3 <= n && !d[i] && !d[i + 1] && d[i + 2] == 1; }

/* Next NAL unit from *pos: Annex B start codes, or (format 3, AVCC) 4-byte big-endian lengths. */
static int next_nal(const uint8_t *d, int n, int format, int *pos, const uint8_t **nal, int *len)
{
    for (int i = *pos;;) {
        if (format == 3) {
            if (i + 4 > n) return 0;
            uint32_t l = (uint32_t)d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];
            if (l == 0 || l > (uint32_t)(n - i - 4)) return 0;
            *nal = d + i + 4; *len = (int)l; *pos = i + 4 + (int)l;
            return 1;
        }
        while (i < n && !start_code(d, i, n)) i++;
        if (i >= n) return 0;
        int s = i += 3;
        while (i < n && !start_code(d, i, n)) i++;
        int e = i;
        while (e > s && !d[e - 1]) e--;
        if (e > s) { *nal = d + s; *len = e - s; *pos = i; return 1; }
    }
}

void *rtp_transmitter_create(const rtp_callbacks *callbacks)
{
    rtp_transmitter *t = calloc(1, sizeof *t);
    if (!t) return NULL;
    pthread_mutex_init(&t->lock, NULL);
    t->cb = *callbacks;
    t->video.fd = t->audio.fd = -1;
    t->video.seq = t->audio.seq = (uint16_t)(time(NULL) ^ (uintptr_t)t);
    return t;
}

static void stop(rtp_transmitter *t) { close_stream(&t->video); close_stream(&t->audio); }

void rtp_transmitter_stop(rtp_transmitter *t)
{
    pthread_mutex_lock(&t->lock);
    stop(t);
    pthread_mutex_unlock(&t->lock);
}

void rtp_transmitter_destroy(rtp_transmitter *t)
{
    if (!t) return;
    stop(t);
    pthread_mutex_destroy(&t->lock);
    free(t);
}

int rtp_transmitter_start(rtp_transmitter *t, const rtp_setting *setting)
{
    pthread_mutex_lock(&t->lock);
    stop(t);
    t->set = *setting;
    t->set.address[sizeof t->set.address - 1] = 0;
    int r = open_stream(&t->video, t->set.address, t->set.video_rtp_port, t->set.video_ssrc);
    if (r == 0 && t->set.av_mode != 0 && t->set.audio_rtp_port > 0)
        r = open_stream(&t->audio, t->set.address, t->set.audio_rtp_port, t->set.audio_ssrc);
    if (r != 0) stop(t);
    t->bytes = t->packets = t->sent = t->frames = 0;
    clock_gettime(CLOCK_MONOTONIC, &t->since);
    pthread_mutex_unlock(&t->lock);
    return r;
}

/* New settings: the bit rate is kept, and a running stream follows a new address, port or SSRC. */
int rtp_transmitter_update(rtp_transmitter *t, const rtp_setting *setting)
{
    int r = 0;
    pthread_mutex_lock(&t->lock);
    t->set = *setting;
    t->set.address[sizeof t->set.address - 1] = 0;
    t->video.ssrc = (uint32_t)t->set.video_ssrc;
    t->audio.ssrc = (uint32_t)t->set.audio_ssrc;
    if (t->video.fd >= 0) r = aim(t->video.fd, t->set.address, t->set.video_rtp_port);
    if (t->audio.fd >= 0 && r == 0) r = aim(t->audio.fd, t->set.address, t->set.audio_rtp_port);
    pthread_mutex_unlock(&t->lock);
    return r;
}

/* Unlocks t, then reports the last period's send rate, loss and frame rate about once a second. */
static void report(rtp_transmitter *t)
{
    struct timespec n;
    clock_gettime(CLOCK_MONOTONIC, &n);
    double secs = (n.tv_sec - t->since.tv_sec) + (n.tv_nsec - t->since.tv_nsec) / 1e9;
    if (secs < 1 || !t->cb.notify_transmit_info) { pthread_mutex_unlock(&t->lock); return; }
    rtp_transmit_info info = { .send_rate = (int)(t->bytes * 8 / secs), .frame_rate = (float)(t->frames / secs),
                               .send_loss = t->packets ? (float)(t->packets - t->sent) / t->packets : 0 };
    info.loss = info.send_loss;
    t->bytes = t->packets = t->sent = t->frames = 0;
    t->since = n;
    pthread_mutex_unlock(&t->lock);
    t->cb.notify_transmit_info(&info, t->cb.arg);
}

int rtp_transmitter_push_video(rtp_transmitter *t, const uint8_t *data, int length, uint64_t timestamp, int format)
{
    pthread_mutex_lock(&t->lock);
    if (t->video.fd < 0 || !data || length <= 0) { pthread_mutex_unlock(&t->lock); return -1; }
    const uint8_t *nal, *next;
    int pos = 0, len, next_len;
    int have = next_nal(data, length, format, &pos, &nal, &len);
    while (have) {
        int more = next_nal(data, length, format, &pos, &next, &next_len);
        send_nal(t, nal, len, (uint32_t)timestamp, !more);
        nal = next; len = next_len; have = more;
    }
    t->frames++;
    report(t);
    return 0;
}

int rtp_transmitter_push_audio(rtp_transmitter *t, const uint8_t *data, int length, uint64_t timestamp)
{
    pthread_mutex_lock(&t->lock);
    int r = t->audio.fd >= 0 && data && length > 0 ? 0 : -1;
    if (r == 0) send_packet(t, &t->audio, PT_AUDIO, 1, (uint32_t)timestamp, NULL, 0, data, length);
    pthread_mutex_unlock(&t->lock);
    return r;
}
