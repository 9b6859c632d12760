/*
 * port.c - device stand-in (not a real serial port, adapter or chip): an LD_PRELOAD library that
 * claims the port path (env COMPROG_PORT, default /dev/ttyS80) and emulates the programmer
 * adapter on it: every written byte is played out as a UART frame in real time (TxD at space =
 * clock high), looped back to RxD when its frame ends, DTR/RTS drive the target's lines at the
 * moment of the call and the target's MISO is read on CTS. The target is chosen at open() from
 * env COMPROG_TARGET ("kind:key=value,..."; unset or "none" = no chip). Optional env
 * COMPROG_WIRING rewires the adapter, e.g. "sck=dtr,mosi=txd,reset=rts,miso=cts" (a '!' before
 * a line inverts it). env COMPROG_TERMINAL names a file the target sends on its UART when it is
 * released from reset. Every other file passes through to libc.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>
#include "device.h"

#pragma weak dev_target_avr
#pragma weak dev_target_at89
#pragma weak dev_target_pic16
#pragma weak dev_target_i2c
#pragma weak dev_target_boot

#define QN 8192                                 /* frames queued per direction */
typedef struct { double start, bt; int n; uint16_t lv; uint8_t b; } frame_t;  /* lv bit i: 1 = mark */

static pthread_mutex_t mu;
static pthread_cond_t cv;
static int port_fd = -1, peer_fd = -1;
static struct termios tio;
static double t0, cur_t;
static frame_t txq[QN]; static int tx_h, tx_n, tx_i; static double tx_busy;
static double rxq_t[QN]; static uint8_t rxq_b[QN]; static int rx_h, rx_n; static double rx_busy;
static int txd_mark = 1, dtr, rts, miso;
static dev_pins_t last = {-1, -1, -1};
static const dev_target_t *tg;
/* wiring: source line of each logical pin: 0 txd(space), 1 dtr, 2 rts; inv flags; miso line */
static int w_src[3] = {0, 1, 2}, w_inv[3], w_miso = TIOCM_CTS, w_miso_inv;

#define REAL(name) static __typeof__(name) *r; if (!r) r = dlsym(RTLD_NEXT, #name)

static double mono_now(void) {
    struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec * 1e-9 - t0;
}
double dev_now(void) { return cur_t; }

long dev_spec_long(const char *s, const char *key, long dflt) {
    size_t k = strlen(key);
    if (!s) return dflt;
    const char *p = strchr(s, ':');
    for (p = p ? p + 1 : s; p && *p; p = strchr(p, ',') ? strchr(p, ',') + 1 : NULL)
        if (!strncmp(p, key, k) && p[k] == '=') return strtol(p + k + 1, NULL, 0);
    return dflt;
}

/* ---- line state ---- */
static void report(double t) {
    int phys[3] = {!txd_mark, dtr, rts}, v[3];
    for (int i = 0; i < 3; i++) v[i] = phys[w_src[i]] ^ w_inv[i];
    if (!tg || (v[0] == last.sck && v[1] == last.mosi && v[2] == last.reset)) return;
    last.sck = v[0]; last.mosi = v[1]; last.reset = v[2];
    if (tg->pins) tg->pins(t, &last);
}
void dev_set_miso(int level) { miso = level ? 1 : 0; }

/* the rates the program sets: 300 (I2C / reset tricks) and the pin configuration's 9600..115200 */
static double bit_time(void) {
    speed_t s = cfgetospeed(&tio);
    static const struct { speed_t s; int b; } m[] = {
        {B300, 300}, {B9600, 9600}, {B19200, 19200}, {B38400, 38400}, {B57600, 57600}, {B115200, 115200}};
    for (unsigned i = 0; i < sizeof m / sizeof m[0]; i++) if (m[i].s == s) return 1.0 / m[i].b;
    return 1.0 / 9600;
}
/* a frame at the current settings: start bit, 8 data bits (LSB first), the program's only
   parity (Mark: one mark bit, at 9600 bit/s and for the boot loader), stop bits */
static frame_t make_frame(uint8_t b, double start) {
    frame_t f = {start, bit_time(), 1, 0, b};       /* start bit: space */
    for (int i = 0; i < 8; i++) f.lv |= ((b >> i) & 1) << f.n++;
    if (tio.c_cflag & PARENB) f.lv |= 1 << f.n++;
    for (int i = (tio.c_cflag & CSTOPB) ? 2 : 1; i > 0; i--) f.lv |= 1 << f.n++;
    return f;
}
/* to the host's RxD; what does not fit in the socket is lost, as on a UART nobody reads */
static void to_host(uint8_t b) {
    if (peer_fd >= 0 && send(peer_fd, &b, 1, MSG_DONTWAIT) < 0) {}
}

static double next_tx(void) {
    if (!tx_n) return 1e300;
    frame_t *f = &txq[tx_h];
    return f->start + tx_i * f->bt;
}
/* process every event up to time t, in time order */
static void advance(double t) {
    for (;;) {
        double a = next_tx(), b = rx_n ? rxq_t[rx_h] : 1e300;
        if (a > t && b > t) break;
        if (a <= b) {
            frame_t *f = &txq[tx_h];
            cur_t = a;
            if (tx_i < f->n) { txd_mark = (f->lv >> tx_i) & 1; report(a); tx_i++; continue; }
            txd_mark = 1; report(a);
            to_host(f->b);
            if (tg && tg->uart_rx) tg->uart_rx(a, f->b);
            tx_h = (tx_h + 1) % QN; tx_n--; tx_i = 0;
        } else {
            cur_t = b; to_host(rxq_b[rx_h]); rx_h = (rx_h + 1) % QN; rx_n--;
        }
    }
    if (t > cur_t) cur_t = t;
}
static void now_(void) { advance(mono_now()); }

void dev_uart_send(const uint8_t *d, int n) {
    pthread_mutex_lock(&mu);
    for (int i = 0; i < n && rx_n < QN; i++) {
        frame_t f = make_frame(d[i], 0);
        double s = rx_busy > cur_t ? rx_busy : cur_t;
        rx_busy = s + f.n * f.bt;
        rxq_t[(rx_h + rx_n) % QN] = rx_busy; rxq_b[(rx_h + rx_n) % QN] = d[i]; rx_n++;
    }
    pthread_cond_signal(&cv);
    pthread_mutex_unlock(&mu);
}
void dev_uart_stop(void) {
    pthread_mutex_lock(&mu);
    while (rx_n && rxq_t[(rx_h + rx_n - 1) % QN] > cur_t + 1e-9) rx_n--;
    rx_busy = cur_t;
    pthread_mutex_unlock(&mu);
}
void dev_send_terminal_text(void) {
    const char *fn = getenv("COMPROG_TERMINAL");
    FILE *fp = fn && *fn ? fopen(fn, "rb") : NULL;
    uint8_t buf[256]; size_t k;
    if (!fp) return;
    while ((k = fread(buf, 1, sizeof buf, fp)) > 0) dev_uart_send(buf, (int)k);
    fclose(fp);
}

static void *player(void *arg) {
    (void)arg;
    pthread_mutex_lock(&mu);
    for (;;) {
        now_();
        double a = next_tx(), b = rx_n ? rxq_t[rx_h] : 1e300, n = a < b ? a : b;
        if (n > 1e299) { pthread_cond_wait(&cv, &mu); continue; }
        n += t0;
        struct timespec ts = {(time_t)n, (long)((n - (time_t)n) * 1e9)};
        pthread_cond_timedwait(&cv, &mu, &ts);
    }
    return NULL;
}

static void parse_wiring(void) {
    const char *w = getenv("COMPROG_WIRING"), *names[3] = {"sck=", "mosi=", "reset="};
    for (int i = 0; i < 3; i++) { w_src[i] = i; w_inv[i] = 0; }     /* read at every open */
    w_miso = TIOCM_CTS; w_miso_inv = 0;
    if (!w) return;
    for (int i = 0; i < 3; i++) {
        const char *p = strstr(w, names[i]);
        if (!p) continue;
        p += strlen(names[i]);
        w_inv[i] = *p == '!'; p += w_inv[i];
        w_src[i] = !strncmp(p, "dtr", 3) ? 1 : !strncmp(p, "rts", 3) ? 2 : 0;
    }
    const char *p = strstr(w, "miso=");
    if (p) {
        p += 5; w_miso_inv = *p == '!'; p += w_miso_inv;
        w_miso = !strncmp(p, "dsr", 3) ? TIOCM_DSR : !strncmp(p, "dcd", 3) ? TIOCM_CAR : TIOCM_CTS;
    }
}

static void init_once(void) {
    pthread_mutexattr_t ma; pthread_condattr_t ca; pthread_t th;
    pthread_mutexattr_init(&ma); pthread_mutexattr_settype(&ma, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&mu, &ma);
    pthread_condattr_init(&ca); pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&cv, &ca);
    struct timespec ts; clock_gettime(CLOCK_MONOTONIC, &ts); t0 = ts.tv_sec + ts.tv_nsec * 1e-9;
    pthread_create(&th, NULL, player, NULL);
    pthread_detach(th);
}

static int claim(const char *path, int flags) {
    const char *pp = getenv("COMPROG_PORT");
    if (!path || strcmp(path, pp && *pp ? pp : "/dev/ttyS80")) return -2;
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, init_once);
    pthread_mutex_lock(&mu);
    if (port_fd >= 0) { pthread_mutex_unlock(&mu); errno = EBUSY; return -1; }
    int sv[2];
    if (socketpair(AF_UNIX, SOCK_STREAM, 0, sv) < 0) { pthread_mutex_unlock(&mu); return -1; }
    if (flags & O_NONBLOCK) fcntl(sv[0], F_SETFL, O_NONBLOCK);
    port_fd = sv[0]; peer_fd = sv[1];
    memset(&tio, 0, sizeof tio);
    tio.c_cflag = CS8 | CREAD | CLOCAL; cfsetospeed(&tio, B9600); cfsetispeed(&tio, B9600);
    now_();
    tx_n = tx_i = rx_n = 0; tx_busy = rx_busy = cur_t;
    txd_mark = 1; dtr = rts = miso = 0; last.sck = last.mosi = last.reset = -1;
    const char *s = getenv("COMPROG_TARGET");
    const dev_target_t *all[] = {&dev_target_avr, &dev_target_at89, &dev_target_pic16,
                                 &dev_target_i2c, &dev_target_boot};
    tg = NULL; parse_wiring();
    for (unsigned i = 0; s && i < sizeof all / sizeof all[0]; i++) {
        size_t k = all[i] ? strlen(all[i]->kind) : 0;
        if (k && !strncmp(s, all[i]->kind, k) && (s[k] == ':' || !s[k])) tg = all[i];
    }
    if (s && *s && strcmp(s, "none") && !tg) fprintf(stderr, "device stand-in: no target for '%s'\n", s);
    if (tg && tg->open) tg->open(s);
    report(cur_t);
    pthread_mutex_unlock(&mu);
    return port_fd;
}

/* ---- intercepted libc functions ---- */
int open(const char *path, int flags, ...) {
    va_list ap; va_start(ap, flags); mode_t m = va_arg(ap, mode_t); va_end(ap);
    int fd = claim(path, flags);
    if (fd != -2) return fd;
    REAL(open); return r(path, flags, m);
}
int open64(const char *path, int flags, ...) {
    va_list ap; va_start(ap, flags); mode_t m = va_arg(ap, mode_t); va_end(ap);
    int fd = claim(path, flags);
    if (fd != -2) return fd;
    REAL(open64); return r(path, flags, m);
}
int openat(int dir, const char *path, int flags, ...) {
    va_list ap; va_start(ap, flags); mode_t m = va_arg(ap, mode_t); va_end(ap);
    int fd = claim(path, flags);
    if (fd != -2) return fd;
    REAL(openat); return r(dir, path, flags, m);
}
int openat64(int dir, const char *path, int flags, ...) {
    va_list ap; va_start(ap, flags); mode_t m = va_arg(ap, mode_t); va_end(ap);
    int fd = claim(path, flags);
    if (fd != -2) return fd;
    REAL(openat64); return r(dir, path, flags, m);
}

int close(int fd) {
    REAL(close);
    if (fd >= 0 && fd == port_fd) {
        pthread_mutex_lock(&mu);
        now_();
        if (tg && tg->close) tg->close();
        tg = NULL; r(peer_fd); peer_fd = port_fd = -1; tx_n = rx_n = tx_i = 0;
        pthread_mutex_unlock(&mu);
    }
    return r(fd);
}

ssize_t read(int fd, void *buf, size_t n) {
    REAL(read);
    if (fd >= 0 && fd == port_fd) { pthread_mutex_lock(&mu); now_(); pthread_mutex_unlock(&mu); }
    return r(fd, buf, n);
}

ssize_t write(int fd, const void *buf, size_t n) {
    if (fd < 0 || fd != port_fd) { REAL(write); return r(fd, buf, n); }
    pthread_mutex_lock(&mu);
    now_();
    for (size_t i = 0; i < n; i++) {
        if (tx_n >= QN) { pthread_mutex_unlock(&mu); return i ? (ssize_t)i : (errno = EAGAIN, -1); }
        double s = tx_busy > cur_t ? tx_busy : cur_t;
        frame_t f = make_frame(((const uint8_t *)buf)[i], s);
        tx_busy = s + f.n * f.bt;
        txq[(tx_h + tx_n++) % QN] = f;
    }
    pthread_cond_signal(&cv);
    pthread_mutex_unlock(&mu);
    return (ssize_t)n;
}

static void wait_until(double t) {          /* called with mu held; lets the player run */
    while (mono_now() < t) {
        pthread_mutex_unlock(&mu);
        double d = t - mono_now();
        struct timespec ts = {(time_t)d, (long)((d - (time_t)d) * 1e9)};
        if (d > 0) nanosleep(&ts, NULL);
        pthread_mutex_lock(&mu);
    }
    now_();
}

int ioctl(int fd, unsigned long req, ...) {
    va_list ap; va_start(ap, req); void *arg = va_arg(ap, void *); va_end(ap);
    REAL(ioctl);
    if (fd < 0 || fd != port_fd) return r(fd, req, arg);
    int ret = 0, *ip = arg;
    pthread_mutex_lock(&mu);
    now_();
    switch (req) {
    case TIOCMGET: {
        int v = (dtr ? TIOCM_DTR : 0) | (rts ? TIOCM_RTS : 0);
        if (miso ^ w_miso_inv) v |= w_miso;
        *ip = v; break;
    }
    case TIOCMSET: case TIOCMBIS: case TIOCMBIC: {
        int v = *ip, d = dtr, s = rts;
        if (req == TIOCMSET) { d = !!(v & TIOCM_DTR); s = !!(v & TIOCM_RTS); }
        else if (req == TIOCMBIS) { d |= !!(v & TIOCM_DTR); s |= !!(v & TIOCM_RTS); }
        else { if (v & TIOCM_DTR) d = 0; if (v & TIOCM_RTS) s = 0; }
        dtr = d; rts = s; report(cur_t); break;
    }
    case FIONREAD: ret = r(fd, req, arg); break;
    case TIOCOUTQ: *ip = tx_n; break;
    case TIOCEXCL: case TIOCNXCL: break;
    default: errno = ENOTTY; ret = -1;
    }
    pthread_mutex_unlock(&mu);
    return ret;
}

int tcgetattr(int fd, struct termios *t) {
    REAL(tcgetattr);
    if (fd < 0 || fd != port_fd) return r(fd, t);
    pthread_mutex_lock(&mu); *t = tio; pthread_mutex_unlock(&mu);
    return 0;
}
int tcsetattr(int fd, int act, const struct termios *t) {
    REAL(tcsetattr);
    if (fd < 0 || fd != port_fd) return r(fd, act, t);
    pthread_mutex_lock(&mu);
    if (act == TCSADRAIN || act == TCSAFLUSH) wait_until(tx_busy);
    now_();
    tio = *t;
    pthread_mutex_unlock(&mu);
    return 0;
}
static void drain_in(void) {
    char b[512];
    while (recv(port_fd, b, sizeof b, MSG_DONTWAIT) > 0) {}
}
int tcflush(int fd, int q) {
    REAL(tcflush);
    if (fd < 0 || fd != port_fd) return r(fd, q);
    pthread_mutex_lock(&mu);
    now_();
    if (q == TCOFLUSH || q == TCIOFLUSH) {      /* frames not yet started are dropped */
        int keep = tx_n && txq[tx_h].start <= cur_t;
        tx_n = keep; if (!keep) tx_i = 0;
        tx_busy = keep ? txq[tx_h].start + txq[tx_h].n * txq[tx_h].bt : cur_t;
    }
    if (q == TCIFLUSH || q == TCIOFLUSH) drain_in();
    pthread_mutex_unlock(&mu);
    return 0;
}
int tcdrain(int fd) {
    REAL(tcdrain);
    if (fd < 0 || fd != port_fd) return r(fd);
    pthread_mutex_lock(&mu); wait_until(tx_busy); pthread_mutex_unlock(&mu);
    return 0;
}
