/*
 * pic16.c - device stand-in (not a real chip): a 14-bit-word PIC16 flash chip in serial
 * programming mode (ICSP), as far as PIC16LowLevel drives it. Reset rising (MCLR to VPP) enters
 * programming mode with the address at 0; a 32-bit "MCHP" key (0x4D434850, LSB first, then one
 * more clock) right after it is the low-voltage entry. Reset falling (and power-up at open) lets
 * the chip run: it sends the COMPROG_TERMINAL text. Commands are 6 bits, LSB first, sampled on
 * the falling clock edge; loads take 16 more clocks (start bit, 14 data bits, stop bit), reads
 * drive MISO on the rising edge of 16 clocks the same way. Commands: 0x00 load configuration
 * (address to 0x2000), 0x02 / 0x03 load program / data memory, 0x04 / 0x05 read program / data
 * memory, 0x06 increment address, 0x08 begin programming (writes the loaded word at the address;
 * right after 0x01, 0x07 it erases the whole chip), 0x09 bulk erase program memory (and the IDs
 * and configuration words when the address is at 0x2000 or above), 0x0B bulk erase data memory,
 * 0x16 reset address; 0x0E (end programming) and others change nothing.
 * Spec keys (COMPROG_TARGET=pic16:key=value,...): id (device ID at 0x2006, default 0x0560),
 * flash (program words, 1024), eeprom (data bytes, 64), config (configuration word at 0x2007,
 * 0x3FFF), cfgn (configuration words from 0x2007, 1), cal (read-only calibration words after
 * them, 0), calval (their value, 0x3FFF), cp / cpd (configuration bits that, when any is 0,
 * make program / data memory read as 0; default 0 = no protection). Any other key (e.g. n=1)
 * only makes the spec, and so the chip's memory, a distinct one.
 */
#include <stdlib.h>
#include <string.h>
#include "device.h"

typedef struct chip {
    struct chip *next;
    char *spec;
    int words, eesize, cfgn, cal, cp, cpd;
    uint16_t *flash, cfg[16];                   /* cfg: 0x2000..0x200F */
    uint8_t *ee;
} chip_t;

enum { CMD, DATA_IN, DATA_OUT };
static chip_t *chips, *c;
static dev_pins_t prev;
static int prog, phase, n, cmd, last1, last2, clocks, skip, latch_data;
static unsigned pc, sr, data, out;

static chip_t *find(const char *spec) {
    for (chip_t *k = chips; k; k = k->next) if (!strcmp(k->spec, spec)) return k;
    chip_t *k = calloc(1, sizeof *k);
    k->spec = strdup(spec);
    k->words = (int)dev_spec_long(spec, "flash", 1024);
    k->eesize = (int)dev_spec_long(spec, "eeprom", 64);
    k->cfgn = (int)dev_spec_long(spec, "cfgn", 1);
    k->cal = (int)dev_spec_long(spec, "cal", 0);
    k->cp = (int)dev_spec_long(spec, "cp", 0);
    k->cpd = (int)dev_spec_long(spec, "cpd", 0);
    k->flash = malloc(k->words * sizeof *k->flash);
    k->ee = malloc(k->eesize > 0 ? k->eesize : 1);
    for (int i = 0; i < k->words; i++) k->flash[i] = 0x3FFF;
    memset(k->ee, 0xFF, k->eesize > 0 ? k->eesize : 1);
    for (int i = 0; i < 16; i++) k->cfg[i] = 0x3FFF;
    k->cfg[6] = dev_spec_long(spec, "id", 0x0560) & 0x3FFF;
    k->cfg[7] = dev_spec_long(spec, "config", 0x3FFF) & 0x3FFF;
    for (int i = 0; i < k->cal && 7 + k->cfgn + i < 16; i++)
        k->cfg[7 + k->cfgn + i] = dev_spec_long(spec, "calval", 0x3FFF) & 0x3FFF;
    k->next = chips; chips = k;
    return k;
}

static int prot(int mask) { return mask && (c->cfg[7] & mask) != mask; }
static int cfg_writable(unsigned i) { return i < 4 || (i >= 7 && i < 7u + c->cfgn); }

static unsigned read_word(int datamem) {
    if (datamem) return (c->eesize <= 0 || prot(c->cpd)) ? 0 : c->ee[pc % c->eesize];
    if (pc >= 0x2000) return pc < 0x2010 ? c->cfg[pc - 0x2000] : 0x3FFF;
    return prot(c->cp) ? 0 : c->flash[pc % c->words];
}

static void erase_config(void) {
    for (unsigned i = 0; i < 16; i++) if (cfg_writable(i)) c->cfg[i] = 0x3FFF;
}

static void program(void) {
    if (last2 == 0x01 && last1 == 0x07) {       /* code protection off: the whole chip */
        for (int i = 0; i < c->words; i++) c->flash[i] = 0x3FFF;
        if (c->eesize > 0) memset(c->ee, 0xFF, c->eesize);
        erase_config();
    } else if (latch_data) {
        if (c->eesize > 0) c->ee[pc % c->eesize] = data & 0xFF;
    } else if (pc >= 0x2000) {
        if (pc < 0x2010 && cfg_writable(pc - 0x2000)) c->cfg[pc - 0x2000] = data;
    } else c->flash[pc % c->words] = data;
}

static void execute(void) {
    phase = CMD;
    switch (cmd) {
    case 0x00: pc = 0x2000; /* fall through */
    case 0x02: case 0x03: latch_data = cmd == 0x03; phase = DATA_IN; data = 0; break;
    case 0x04: case 0x05: out = read_word(cmd == 0x05); phase = DATA_OUT; break;
    case 0x06: pc = pc >= 0x2000 ? (0x2000 | ((pc + 1) & 0x1FFF)) : ((pc + 1) & 0x1FFF); break;
    case 0x08: program(); break;
    case 0x09:
        for (int i = 0; i < c->words; i++) c->flash[i] = 0x3FFF;
        if (pc >= 0x2000) erase_config();
        break;
    case 0x0B: if (c->eesize > 0) memset(c->ee, 0xFF, c->eesize); break;
    case 0x16: pc = 0; break;
    }
    last2 = last1; last1 = cmd;
    n = 0; cmd = 0;
}

static void enter(void) {
    prog = 1; pc = 0; phase = CMD; n = cmd = 0; clocks = 0; sr = 0; skip = 0; last1 = last2 = -1;
    dev_set_miso(0);
}

static void falling(int mosi) {
    if (skip) { skip = 0; return; }
    sr = (sr >> 1) | ((unsigned)mosi << 31);
    if (++clocks == 32 && sr == 0x4D434850u) { enter(); skip = 1; return; }
    switch (phase) {
    case CMD:
        cmd |= mosi << n;
        if (++n == 6) execute();
        break;
    case DATA_IN:
        data |= (unsigned)mosi << n;
        if (++n == 16) { data = (data >> 1) & 0x3FFF; phase = CMD; n = 0; }
        break;
    case DATA_OUT:
        if (++n == 16) { phase = CMD; n = 0; dev_set_miso(0); }
        break;
    }
}

static void pic_pins(double t, const dev_pins_t *p) {
    (void)t;
    if (!c) return;
    if (p->reset != prev.reset) {               /* reset -1 at open: powered up running */
        if (p->reset) enter();
        else { prog = 0; dev_set_miso(0); dev_send_terminal_text(); }
    }
    if (prog && p->sck != prev.sck) {
        if (p->sck) {
            if (phase == DATA_OUT) dev_set_miso(n >= 1 && n <= 14 ? (out >> (n - 1)) & 1 : 0);
        } else falling(p->mosi);
    }
    prev = *p;
}

static void pic_open(const char *spec) {
    c = find(spec ? spec : "pic16");
    prog = 0;
    prev.sck = prev.mosi = 0;
    prev.reset = -1;
    dev_set_miso(0);
}

static void pic_close(void) { prog = 0; }

const dev_target_t dev_target_pic16 = {"pic16", pic_open, pic_pins, NULL, pic_close};
