/*
 * boot.c - device stand-in (not a real chip or boot loader): an AVR running the boot loader that
 * src/AVRIBoot.cs talks to, on the adapter's UART (target RxD = host TxD, target TxD = host RxD;
 * the adapter's loopback echo is port.c's). Released from reset (RTS off) with the MODE line
 * (logical mosi, DTR) at the level `mode` the loader starts; at the other level, or once the loader
 * has erased itself ('X'), the application runs: it sends the COMPROG_TERMINAL text and ignores
 * what it receives. The loader answers the 0x80 tune byte with `tune`, then takes the packets of
 * the comment at the top of AVRIBoot.cs: [cmd] [addr 3, low first] [count 2, low first]
 * [count data bytes for 'P' 'w' 'F' 'L'] [CRC16 high, low] (CRC-16 0x1021 from 0 over the bytes
 * before it), and answers a status byte (0 Ok, 1 CRC error, 2 address refused, 3 unknown command)
 * and after Ok the bytes the command returns. Page writes and erases, EEPROM, fuse and lock writes
 * at or above flash - 256 (its own boot area, which holds the loader's code) or past the memory are
 * refused. A page write only clears bits ('E' erases); the flash reads 0xFF after 'W' or 'E' until
 * 'A'; 'B' answers 1 while the last write lasts. Memory starts erased (but the boot area) and lasts
 * as long as the process, one memory per distinct COMPROG_TARGET text.
 * Keys (numbers may be 0x..), defaults an ATmega8:
 *   sig=0x1E9307 (3 signature bytes)  flash=8192  page=64  eeprom=512  (sizes in bytes)
 *   fuses=2 (index 0 low, 1 high, 2 extended)  lfuse=0xE4 hfuse=0xDA efuse=0xFF
 *   lock=0xFF (the lock byte; a write only clears bits)
 *   mode=0 (MODE level that starts the loader)  tune=8 (answer to 0x80)
 *   twr=4500 tee=3400 (flash page write / erase and EEPROM write times in microseconds)
 *   noise=0 (N > 0: one bit of every Nth packet is hit on the way in)
 *   e.g. COMPROG_TARGET=boot:sig=0x1E9406,flash=16384,page=128,fuses=3,efuse=0xF8
 */
#include <stdlib.h>
#include <string.h>
#include "device.h"

#define BOOT 256

typedef struct chip {
    struct chip *next;
    char *spec;
    int flash_n, page_n, ee_n, fuses, mode, tune, noise, gone;
    uint8_t *flash, *ee, *buf, fuse[3], lock, sig[3];
    double twr, tee;
} chip_t;

static chip_t *chips, *c;
static int prev_reset, state, n, packets, rww;     /* state: 0 reset, 1 waiting for 0x80, 2 loader, 3 application */
static uint8_t pkt[2100];
static double busy_until;

static chip_t *find_chip(const char *spec) {
    for (chip_t *k = chips; k; k = k->next) if (!strcmp(k->spec, spec)) return k;
    chip_t *k = calloc(1, sizeof *k);
    k->spec = strdup(spec);
    long sig = dev_spec_long(spec, "sig", 0x1E9307);
    for (int i = 0; i < 3; i++) k->sig[i] = (uint8_t)(sig >> (16 - 8 * i));
    k->flash_n = (int)dev_spec_long(spec, "flash", 8192);
    k->page_n = (int)dev_spec_long(spec, "page", 64);
    k->ee_n = (int)dev_spec_long(spec, "eeprom", 512);
    k->fuses = (int)dev_spec_long(spec, "fuses", 2);
    k->fuse[0] = (uint8_t)dev_spec_long(spec, "lfuse", 0xE4);
    k->fuse[1] = (uint8_t)dev_spec_long(spec, "hfuse", 0xDA);
    k->fuse[2] = (uint8_t)dev_spec_long(spec, "efuse", 0xFF);
    k->lock = (uint8_t)dev_spec_long(spec, "lock", 0xFF);
    k->mode = (int)dev_spec_long(spec, "mode", 0);
    k->tune = (int)dev_spec_long(spec, "tune", 8);
    k->noise = (int)dev_spec_long(spec, "noise", 0);
    k->twr = dev_spec_long(spec, "twr", 4500) * 1e-6;
    k->tee = dev_spec_long(spec, "tee", 3400) * 1e-6;
    k->flash = malloc(k->flash_n); memset(k->flash, 0xFF, k->flash_n);
    for (int i = k->flash_n - BOOT; i >= 0 && i < k->flash_n; i++) k->flash[i] = (uint8_t)(i * 7 + 0x0C);
    k->ee = malloc(k->ee_n + 1); memset(k->ee, 0xFF, k->ee_n + 1);
    k->buf = malloc(k->page_n); memset(k->buf, 0xFF, k->page_n);
    k->next = chips; chips = k;
    return k;
}

static int crc16(const uint8_t *d, int len) {
    int crc = 0;
    for (int i = 0; i < len; i++) {
        crc ^= d[i] << 8;
        for (int b = 0; b < 8; b++) crc = (crc & 0x8000) ? (crc << 1) ^ 0x1021 : crc << 1;
    }
    return crc & 0xFFFF;
}
static int has_data(uint8_t cmd) { return cmd == 'P' || cmd == 'w' || cmd == 'F' || cmd == 'L'; }

static void reply(uint8_t status, const uint8_t *d, int len) {
    dev_uart_send(&status, 1);
    if (status == 0 && len > 0) dev_uart_send(d, len);
}

/* a whole packet of len bytes is in pkt */
static void packet(double t, int len) {
    unsigned a = pkt[1] | pkt[2] << 8 | pkt[3] << 16, cnt = pkt[4] | pkt[5] << 8;
    unsigned page = c->page_n ? a - a % c->page_n : a, app = c->flash_n - BOOT;
    uint8_t *d = pkt + 6, v;
    if (c->noise > 0 && ++packets % c->noise == 0) pkt[len - 1] ^= 0x10;
    if (crc16(pkt, len - 2) != (pkt[len - 2] << 8 | pkt[len - 1])) { reply(1, NULL, 0); return; }
    switch (pkt[0]) {
    case 'S': reply(0, c->sig, 3); return;
    case 'R':
        if (a + cnt > (unsigned)c->flash_n) break;
        if (!rww) { uint8_t ff[2048]; memset(ff, 0xFF, sizeof ff); reply(0, ff, cnt > sizeof ff ? sizeof ff : cnt); return; }
        reply(0, c->flash + a, cnt); return;
    case 'P':
        if (page >= app || a % c->page_n + cnt > (unsigned)c->page_n) break;
        memcpy(c->buf + a % c->page_n, d, cnt); reply(0, NULL, 0); return;
    case 'W': case 'E':
        if (page >= app) break;
        for (int i = 0; i < c->page_n; i++) c->flash[page + i] = pkt[0] == 'E' ? 0xFF : c->flash[page + i] & c->buf[i];
        memset(c->buf, 0xFF, c->page_n);
        busy_until = t + c->twr; rww = 0; reply(0, NULL, 0); return;
    case 'B': v = t < busy_until; reply(0, &v, 1); return;
    case 'A': rww = 1; reply(0, NULL, 0); return;
    case 'I': reply(0, NULL, 0); return;
    case 'r': if (a >= (unsigned)c->ee_n) break;
        reply(0, c->ee + a, 1); return;
    case 'w': if (a >= (unsigned)c->ee_n) break;
        c->ee[a] = d[0]; busy_until = t + c->tee; reply(0, NULL, 0); return;
    case 'f': if (a >= (unsigned)c->fuses) break;
        reply(0, c->fuse + a, 1); return;
    case 'F': if (a >= (unsigned)c->fuses) break;
        c->fuse[a] = d[0]; reply(0, NULL, 0); return;
    case 'l': if (a) break;
        reply(0, &c->lock, 1); return;
    case 'L': if (a) break;
        c->lock &= d[0]; reply(0, &c->lock, 1); return;
    case 'X':                                   /* erases its boot area and the first page */
        memset(c->flash + app, 0xFF, BOOT); memset(c->flash, 0xFF, c->page_n);
        c->gone = 1; reply(0, NULL, 0); state = 3; return;
    default: reply(3, NULL, 0); return;
    }
    reply(2, NULL, 0);
}

static void uart_rx(double t, uint8_t b) {
    if (state == 1 && b == 0x80) {              /* tune byte: the baud rate is measured */
        uint8_t v = (uint8_t)c->tune;
        dev_uart_send(&v, 1); state = 2; n = 0;
        return;
    }
    if (state != 2) return;
    pkt[n++] = b;
    int len = n >= 6 ? 8 + (has_data(pkt[0]) ? (pkt[4] | pkt[5] << 8) : 0) : 0;
    if (len > (int)sizeof pkt) n = 0;
    else if (n == len) { n = 0; packet(t, len); }
}

static void pins(double t, const dev_pins_t *p) {
    (void)t;
    if (p->reset && prev_reset != 1) { dev_uart_stop(); state = 0; }
    if (!p->reset && prev_reset != 0) {         /* released: the loader or the application runs */
        state = !c->gone && p->mosi == c->mode ? 1 : 3;
        n = 0; rww = 1; busy_until = 0;
        if (state == 3) dev_send_terminal_text();
    }
    prev_reset = p->reset;
}

static void open_boot(const char *spec) { c = find_chip(spec); prev_reset = -1; state = 0; packets = 0; }

const dev_target_t dev_target_boot = {"boot", open_boot, pins, uart_rx, NULL};
