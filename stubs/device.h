/*
 * device.h - device stand-in (not the real adapter or chip): the interface between the adapter
 * model in port.c and the target models (avr.c, pic16.c, i2c.c, boot.c).
 *
 * port.c claims the serial port path, plays every written byte out as a UART frame in real time
 * and reports each change of the adapter's lines to the chosen target, in time order, as logical
 * pins after the wiring (see DEVICE.md):
 *   sck   1 while the clock is high (default: TxD at space; rewired: the DTR line)
 *   mosi  the MOSI / boot MODE line (default DTR)
 *   reset 1 while RTS is on (target held in reset / programming mode; I2C SDA from the host)
 * The target drives miso (CTS by default) through dev_set_miso() and may send UART bytes to the
 * host's RxD with dev_uart_send().
 */
#ifndef DEVICE_H
#define DEVICE_H

#include <stdint.h>

typedef struct {
    int sck;
    int mosi;
    int reset;
} dev_pins_t;

typedef struct {
    const char *kind;                                   /* "avr", "at89", "pic16", "i2c", "boot" */
    void (*open)(const char *spec);                     /* port opened; spec: COMPROG_TARGET text */
    void (*pins)(double t, const dev_pins_t *p);        /* a pin changed at time t (seconds) */
    void (*uart_rx)(double t, uint8_t byte);            /* the target's UART received a frame */
    void (*close)(void);                                /* port closed */
} dev_target_t;

/* Provided by port.c for the targets. */
void   dev_set_miso(int level);                         /* 1 = line high (CTS on) */
void   dev_uart_send(const uint8_t *data, int n);       /* queued to RxD at the current settings */
double dev_now(void);                                   /* the adapter's clock, seconds */
long   dev_spec_long(const char *spec, const char *key, long dflt); /* "key=value" in the spec */
void   dev_send_terminal_text(void);                    /* the COMPROG_TERMINAL file to RxD */
void   dev_uart_stop(void);                             /* drop the target's RxD bytes not yet sent */

extern const dev_target_t dev_target_avr, dev_target_at89, dev_target_pic16,
                          dev_target_i2c, dev_target_boot;

#endif
