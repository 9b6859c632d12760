/*
 * i2c.c - device stand-in (not a real chip): a 24C02/04/08/16 serial EEPROM on the adapter's I2C
 * lines. SCL = the sck pin; SDA from the host = the reset pin (RTS on = SDA released high, the
 * level I2CLowLevel's I2CSetSDA asks for); SDA to the host = miso. The bus is open drain: the
 * level both sides see is the AND of the host's and the chip's drive. START / STOP = SDA falling /
 * rising while SCL is high; bits are taken on the SCL rising edge, the chip changes its drive after
 * the falling edge (ACK, read data). Byte and page write (the page latch rolls over and is written
 * at STOP, a START aborts it; no ACK while the write cycle lasts), current, random and sequential
 * read (the address rolls over the whole chip).
 *
 * COMPROG_TARGET = "i2c:key=value,...":
 *   size  bytes: 256 = 24C02 (default), 512 = 24C04, 1024 = 24C08, 2048 = 24C16; 0 = no chip on the bus
 *   page  page write size (default 8 for 256 bytes, else 16)
 *   a     the A2..A1..A0 pins as 0..7 (default 0); bits used as block bits by the part are ignored
 *   twr   write cycle in ms (default 5)
 */
#include <string.h>
#include "device.h"

enum { IDLE, DEV, WORD, DATA, READ };

static struct { char spec[128]; uint8_t mem[2048]; } mems[8];
static int nmems;
static uint8_t *mem;
static int size, page, pins_a, bmask;
static double twr, busy;
static int scl, host, chip = 1;        /* SCL, the host's SDA drive, the chip's SDA drive */
static int state, bit, sr, mack;       /* bit = clock 0..8 of the byte; mack = master ACKed */
static int addr, block, pbase, nlatch;
static uint8_t latch[64], lset[64];

static void i2c_open(const char *spec)
{
    int i;

    for (i = 0; i < nmems && strcmp(mems[i].spec, spec); i++)
        ;
    if (i == nmems && nmems < 8) {
        strncpy(mems[nmems].spec, spec, sizeof mems[0].spec - 1);
        memset(mems[nmems++].mem, 0xFF, sizeof mems[0].mem);
    }
    mem = mems[i < 8 ? i : 7].mem;
    size = (int)dev_spec_long(spec, "size", 256);
    if (size > 2048)
        size = 2048;
    page = (int)dev_spec_long(spec, "page", size > 256 ? 16 : 8);
    if (page < 1 || page > 64)
        page = 8;
    pins_a = (int)dev_spec_long(spec, "a", 0);
    twr = dev_spec_long(spec, "twr", 5) / 1000.0;
    bmask = size / 256 - 1;
    state = IDLE;
    chip = 1;
    busy = 0;
    dev_set_miso(host & chip);
}

static void start(void)
{
    state = size ? DEV : IDLE;
    bit = -1;                           /* SCL still high: its falling edge is no bit */
    sr = nlatch = 0;
    memset(lset, 0, sizeof lset);
}

static void stop(double t)
{
    int i;

    if (state == DATA && nlatch) {
        for (i = 0; i < page; i++)
            if (lset[i])
                mem[pbase + i] = latch[i];
        busy = t + twr;
    }
    state = IDLE;
}

/* A whole byte came in (after the falling edge of its 8th clock): ACK it or not. */
static void got_byte(double t)
{
    int ack = 1;

    switch (state) {
    case DEV:
        if ((sr & 0xF0) != 0xA0 || (((sr >> 1) ^ pins_a) & 7 & ~bmask) || t < busy) {
            ack = 0;
            state = IDLE;
        } else if (sr & 1) {
            state = READ;
            mack = 1;
        } else {
            block = (sr >> 1) & bmask;
            state = WORD;
        }
        break;
    case WORD:
        addr = (block << 8 | sr) & (size - 1);
        pbase = addr & ~(page - 1);
        state = DATA;
        break;
    case DATA:
        latch[addr & (page - 1)] = (uint8_t)sr;
        lset[addr & (page - 1)] = 1;
        nlatch++;
        addr = pbase | ((addr + 1) & (page - 1));
        break;
    }
    chip = !ack;
}

static void rise(void)
{
    int sda = host & chip;

    if (state == READ) {
        if (bit == 8)
            mack = !sda;
    } else if (state != IDLE && bit < 8) {
        sr = (sr << 1 | sda) & 0xFF;
    }
}

static void fall(double t)
{
    if (state == IDLE)
        return;
    if (++bit == 8) {
        if (state == READ)
            chip = 1;                   /* released for the master's ACK */
        else
            got_byte(t);
    } else if (bit == 9) {
        bit = sr = 0;
        chip = 1;
        if (state == READ) {
            if (mack) {
                sr = mem[addr];
                addr = (addr + 1) & (size - 1);
                chip = sr >> 7 & 1;
            } else {
                state = IDLE;
            }
        }
    } else if (state == READ) {
        chip = sr >> (7 - bit) & 1;
    }
}

static void i2c_pins(double t, const dev_pins_t *p)
{
    int sda0 = host & chip;

    if (p->sck == scl) {
        host = p->reset;
        if (scl && (host & chip) != sda0) {
            if (sda0)
                start();
            else
                stop(t);
        }
    } else {
        host = p->reset;
        scl = p->sck;
        if (scl)
            rise();
        else
            fall(t);
    }
    dev_set_miso(host & chip);
}

static void i2c_close(void)
{
    state = IDLE;
    chip = 1;
}

const dev_target_t dev_target_i2c = { "i2c", i2c_open, i2c_pins, NULL, i2c_close };
