/*
 * avr.c - device stand-in (not a real chip): an AVR and an AT89S chip on the adapter's SPI lines
 * in serial programming mode (held in reset, SCK = sck, MOSI = mosi, MISO = miso; data sampled
 * on the rising clock edge, shifted out on the falling one). Memory starts erased and lasts as
 * long as the process, one memory per distinct COMPROG_TARGET text.
 *
 * avr: the serial programming instruction set of the AVR datasheets (programming enable with the
 *      0x53 echo, signature, flash read / page load / page write, EEPROM read and write, chip
 *      erase, fuse and lock read and write; an instruction that arrives while a write is still
 *      busy is ignored, as on the chip). Keys (numbers may be 0x..):
 *      sig=0x1E9007 (3 signature bytes)  flash=1024  page=32  eeprom=64  (sizes in bytes)
 *      fuses=2 (1..3: low, high, extended)  lfuse=0x6A hfuse=0xFF efuse=0xFF  lock=0xFF
 *      lockmask=0x03 (lock bits the chip has)
 *      tflash=4500 teeprom=9000 terase=9000 tfuse=4500 (write times in microseconds)
 *      e.g. COMPROG_TARGET=avr:sig=0x1E9007,flash=1024,page=32,eeprom=64,lockmask=0x03
 * at89: AT89S serial programming: programming enable answers 0x69 in its 4th byte, chip erase,
 *      byte read / write, page write (0x50, 256 bytes), signature (0x28, index in byte 2), lock
 *      bits write (0xAC 0xE1..0xE3) and read (0x24, LB1..LB3 = bits 2..4, 1 = programmed).
 *      Keys: sig=0x1E5106  flash=4096  lock=0 (LB bits programmed, bit 0 = LB1)
 */
#include <stdlib.h>
#include <string.h>
#include "device.h"

typedef struct chip {
    struct chip *next;
    char *spec;
    int at89, flash_n, page_n, ee_n, fuses;
    uint8_t *flash, *ee, *buf, fuse[3], lock, lockmask, sig[3];
    double tflash, teeprom, terase, tfuse;
} chip_t;

static chip_t *chips, *c;
static dev_pins_t pin = {0, 0, -1};
static int enabled, sampled, nbit, pos;
static uint8_t reg, out, cmd[4];   /* reg: bits received, out: shifted out on MISO */
static uint16_t win;
static double busy_until;

static chip_t *find_chip(const char *spec, int at89) {
    for (chip_t *k = chips; k; k = k->next) if (!strcmp(k->spec, spec)) return k;
    chip_t *k = calloc(1, sizeof *k);
    k->spec = strdup(spec); k->at89 = at89;
    long sig = dev_spec_long(spec, "sig", at89 ? 0x1E5106 : 0x1E9007);
    for (int i = 0; i < 3; i++) k->sig[i] = (uint8_t)(sig >> (16 - 8 * i));
    k->flash_n = (int)dev_spec_long(spec, "flash", at89 ? 4096 : 1024);
    k->page_n = (int)dev_spec_long(spec, "page", 32);
    k->ee_n = (int)dev_spec_long(spec, "eeprom", at89 ? 0 : 64);
    k->fuses = (int)dev_spec_long(spec, "fuses", 2);
    k->fuse[0] = (uint8_t)dev_spec_long(spec, "lfuse", 0x6A);
    k->fuse[1] = (uint8_t)dev_spec_long(spec, "hfuse", 0xFF);
    k->fuse[2] = (uint8_t)dev_spec_long(spec, "efuse", 0xFF);
    k->lockmask = (uint8_t)dev_spec_long(spec, "lockmask", 0x03);
    k->lock = (uint8_t)dev_spec_long(spec, "lock", at89 ? 0 : 0xFF);
    k->tflash = dev_spec_long(spec, "tflash", 4500) * 1e-6;
    k->teeprom = dev_spec_long(spec, "teeprom", 9000) * 1e-6;
    k->terase = dev_spec_long(spec, "terase", 9000) * 1e-6;
    k->tfuse = dev_spec_long(spec, "tfuse", 4500) * 1e-6;
    k->flash = malloc(k->flash_n + 1); memset(k->flash, 0xFF, k->flash_n + 1);
    k->ee = malloc(k->ee_n + 1); memset(k->ee, 0xFF, k->ee_n + 1);
    k->buf = malloc(k->page_n + 1); memset(k->buf, 0xFF, k->page_n + 1);
    k->next = chips; chips = k;
    return k;
}

static void erase(void) {
    memset(c->flash, 0xFF, c->flash_n); memset(c->ee, 0xFF, c->ee_n);
    c->lock = c->at89 ? 0 : 0xFF;
}

/* ---- AVR ---- */
static int avr_locked(int verify) {          /* LB1/LB2: 0 = programmed */
    int lb = c->lock & 3;
    return verify ? lb == 0 : lb != 3;
}
static uint8_t avr_read(double t) {         /* after byte 3: the byte shifted out in byte 4 */
    unsigned a = ((unsigned)cmd[1] << 8) | cmd[2];
    if (t < busy_until) return 0xFF;
    switch (cmd[0]) {
    case 0x20: case 0x28: {
        unsigned b = (a * 2 + (cmd[0] == 0x28)) % c->flash_n;
        return avr_locked(1) ? 0xFF : c->flash[b];
    }
    case 0xA0: return c->ee_n && !avr_locked(1) ? c->ee[a % c->ee_n] : 0xFF;
    case 0x30: return (cmd[2] & 3) < 3 ? c->sig[cmd[2] & 3] : 0xFF;
    case 0x50: if (cmd[1] == 0x00) return c->fuse[0];
               if (cmd[1] == 0x08 && c->fuses > 2) return c->fuse[2];
               break;
    case 0x58: if (cmd[1] == 0x08 && c->fuses > 1) return c->fuse[1];
               if (cmd[1] == 0x00) return c->lock | (uint8_t)~c->lockmask;
               break;
    }
    return cmd[2];                              /* no read: the echo of byte 3 */
}
static void avr_exec(double t) {            /* after byte 4 */
    unsigned a = ((unsigned)cmd[1] << 8) | cmd[2];
    if (t < busy_until) return;
    switch (cmd[0]) {
    case 0x40: case 0x48: {
        unsigned w = c->page_n / 2 ? a % (c->page_n / 2) : 0;
        c->buf[(w * 2 + (cmd[0] == 0x48)) % c->page_n] = cmd[3];
        break;
    }
    case 0x4C: {
        unsigned base = (a * 2) / c->page_n * c->page_n % c->flash_n;
        if (!avr_locked(0))
            for (int i = 0; i < c->page_n; i++) c->flash[base + i] &= c->buf[i];
        memset(c->buf, 0xFF, c->page_n);
        busy_until = t + c->tflash;
        break;
    }
    case 0xC0:
        if (c->ee_n && !avr_locked(0)) c->ee[a % c->ee_n] = cmd[3];
        busy_until = t + c->teeprom;
        break;
    case 0xAC:
        if ((cmd[1] & 0xE0) == 0x80) { erase(); busy_until = t + c->terase; break; }
        if ((cmd[1] & 0xE0) == 0xE0) { c->lock &= cmd[3] | (uint8_t)~c->lockmask; busy_until = t + c->tfuse; break; }
        if (cmd[1] != 0xA0 && cmd[1] != 0xA8 && cmd[1] != 0xA4) break;   /* programming enable */
        if (!avr_locked(0)) {
            if (cmd[1] == 0xA0) c->fuse[0] = cmd[3];
            if (cmd[1] == 0xA8 && c->fuses > 1) c->fuse[1] = cmd[3];
            if (cmd[1] == 0xA4 && c->fuses > 2) c->fuse[2] = cmd[3];
        }
        busy_until = t + c->tfuse;
        break;
    }
}

/* ---- AT89S ---- */
static int at89_page = -1;                  /* byte count within a page write, -1 = none */
static uint8_t at89_read(void) {
    unsigned a = ((unsigned)cmd[1] << 8) | cmd[2];
    switch (cmd[0]) {
    case 0xAC: return cmd[1] == 0x53 ? 0x69 : 0xFF;
    case 0x20: return (c->lock & 2) ? 0xFF : c->flash[a % c->flash_n];
    case 0x28: return cmd[1] < 3 ? c->sig[cmd[1]] : 0xFF;
    case 0x24: return (uint8_t)(0xE3 | (c->lock & 7) << 2);
    }
    return 0xFF;
}
static void at89_exec(void) {
    unsigned a = ((unsigned)cmd[1] << 8) | cmd[2];
    if (cmd[0] == 0x40 && !(c->lock & 1)) c->flash[a % c->flash_n] = cmd[3];
    if (cmd[0] == 0xAC && (cmd[1] & 0xE0) == 0x80) erase();
    if (cmd[0] == 0xAC && cmd[1] >= 0xE1 && cmd[1] <= 0xE3) c->lock |= (1 << (cmd[1] - 0xE0)) - 1;
}

/* ---- the serial engine ---- */
static void byte_done(double t) {
    if (c->at89 && at89_page >= 0) {        /* 0x50 page write: 256 data bytes after byte 2 */
        unsigned a = ((unsigned)cmd[1] << 8) + at89_page;
        if (!(c->lock & 1)) c->flash[a % c->flash_n] = reg;
        if (++at89_page == 256) { at89_page = -1; pos = 0; }
        return;
    }
    cmd[pos++] = reg;
    if (c->at89) {
        if (pos == 2 && cmd[0] == 0x50) { at89_page = 0; return; }
        if (pos == 3) out = at89_read();
        if (pos == 4) { at89_exec(); pos = 0; }
    } else {
        if (pos == 3) out = avr_read(t);
        if (pos == 4) { avr_exec(t); pos = 0; }
    }
}

static void pins(double t, const dev_pins_t *p) {
    int was_reset = pin.reset;
    if (p->reset && was_reset != 1) {       /* into reset: programming interface starts idle */
        dev_uart_stop();
        enabled = nbit = pos = 0; reg = win = 0; at89_page = -1;
        out = c->at89 ? 0xFF : 0;
    }
    if (!p->reset && was_reset != 0) dev_send_terminal_text();   /* released: the program runs */
    if (p->reset) {
        if (p->sck && !pin.sck) sampled = p->mosi;
        if (!p->sck && pin.sck == 1 && was_reset == 1) {
            reg = (uint8_t)(reg << 1 | sampled);
            out = (uint8_t)(out << 1 | (c->at89 ? 1 : sampled));  /* the AVR echoes, the AT89 not */
            win = (uint16_t)(win << 1 | sampled);
            if (!enabled) {
                if (win == 0xAC53) { enabled = 1; nbit = 0; cmd[0] = 0xAC; cmd[1] = 0x53; pos = 2; }
            } else if (++nbit == 8) { nbit = 0; byte_done(t); }
        }
    }
    pin = *p;
    dev_set_miso(p->reset ? out >> 7 : 0);
}

static void open_avr(const char *spec) { c = find_chip(spec, 0); pin.reset = -1; pin.sck = 0; }
static void open_at89(const char *spec) { c = find_chip(spec, 1); pin.reset = -1; pin.sck = 0; }

const dev_target_t dev_target_avr = {"avr", open_avr, pins, NULL, NULL};
const dev_target_t dev_target_at89 = {"at89", open_at89, pins, NULL, NULL};
