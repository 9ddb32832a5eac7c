#!/usr/bin/env python3
"""Stand-in for the PIC32 board that the program upgrades, on a pseudo-terminal.

Not the real device: a plain stand-in that answers as Programmer.cs expects.
In boot mode it takes the bootloader's packets (STX, bytes escaped by DLE,
checksum, ETX) and keeps a flash memory; after the reset its new firmware
takes the data records (":" and hex) and keeps a data memory. The pty's slave
end is linked under --port, where Mono's SerialPort.GetPortNames() lists it.
"""
import argparse
import os
import pty
import select
import signal
import struct
import sys
import time
import tty

STX, ETX, DLE = 0x55, 0x04, 0x05
FLASH_BASE = 0x9D000000


def packet(data):
    """Encodes a packet of the bootloader: STX, bytes and checksum escaped, ETX."""
    out = bytearray([STX])
    for b in list(data) + [(-sum(data)) & 0xFF]:
        if b in (STX, ETX, DLE):
            out.append(DLE)
        out.append(b)
    out.append(ETX)
    return bytes(out)


class Board:
    def __init__(self, args, write):
        self.args = args
        self.write = write
        self.flash = bytearray(b"\xff" * args.flash_size)
        self.data = bytearray()
        self.synced = False
        self.boot = True
        self.pkt = None
        self.esc = False
        self.text = ""

    def feed(self, chunk):
        if not self.boot:
            self.feed_text(chunk.decode("ascii", "replace"))
        elif not self.synced and self.pkt is None and chunk == b"U" * len(chunk):
            self.write(chunk)
        else:
            self.feed_packet(chunk)

    def feed_packet(self, chunk):
        for b in chunk:
            if self.esc:
                self.esc = False
                if self.pkt is not None:
                    self.pkt.append(b)
            elif b == DLE:
                self.esc = True
            elif b == STX:
                self.pkt = bytearray()
            elif b == ETX:
                if self.pkt is not None and sum(self.pkt) & 0xFF == 0:
                    self.command(bytes(self.pkt[:-1]))
                self.pkt = None
            elif self.pkt is not None:
                self.pkt.append(b)

    def command(self, cmd):
        if not cmd:
            return
        if cmd[0] == 0x0A:
            if len(cmd) >= 8 and bytes(reversed(cmd[4:8])) == bytes(int(c) for c in self.args.boot_code):
                self.synced = True
                self.write(packet([0x0A, 0x00]))
            return
        if not self.synced:
            return
        if cmd == bytes(6):
            # Reset: the new firmware starts and takes data records.
            self.boot = False
            return
        count = cmd[2] | cmd[3] << 8 if len(cmd) >= 4 else 0
        address = struct.unpack("<I", cmd[4:8])[0] - FLASH_BASE if len(cmd) >= 8 else 0
        if cmd[0] == 0x09:
            self.write(packet(struct.pack("<I", self.args.flash_size) + bytes([1, 0, self.args.device_id]) + bytes(5)))
        elif cmd[0] == 0x03:
            self.flash[:] = b"\xff" * len(self.flash)
            self.write(packet([0x03, 0x00]))
        elif cmd[0] == 0x02:
            self.flash[address:address + len(cmd) - 8] = cmd[8:]
            self.write(packet([0x02, 0x00]))
        elif cmd[0] == 0x22:
            self.write(packet([0x22, 0x00]))
        elif cmd[0] == 0x01:
            self.write(packet(bytes([0x01, 0x00]) + cmd[2:8] + self.flash[address:address + count * 4]))
        elif cmd[0] == 0x08:
            size = cmd[4] | cmd[5] << 8 | cmd[6] << 16
            self.write(packet([0x08, 0x00]))
            if self.args.flash_out:
                with open(self.args.flash_out, "wb") as f:
                    f.write(self.flash[:size])

    def feed_text(self, text):
        self.text += text
        while True:
            start = self.text.find(":")
            if start < 0 or len(self.text) < start + 3:
                return
            self.text = self.text[start:]
            end = 1 + 2 * (int(self.text[1:3], 16) + 6)
            if len(self.text) < end:
                return
            record = bytes.fromhex(self.text[1:end])
            self.text = self.text[end:]
            if sum(record) & 0xFF == 0:
                self.record(record)
                self.write(b".\r\n")

    def record(self, record):
        count, kind = record[0], record[4]
        address = record[1] << 16 | record[2] << 8 | record[3]
        if kind == 0x03:
            self.data = bytearray()
        elif kind == 0x02:
            if len(self.data) < address + count:
                self.data += b"\xff" * (address + count - len(self.data))
            self.data[address:address + count] = record[5:5 + count]
        elif kind == 0x05 and self.args.data_out:
            with open(self.args.data_out, "wb") as f:
                f.write(self.data)


def main():
    p = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    p.add_argument("--port", default="/dev/ttyUSB0")
    p.add_argument("--boot-code", default="1800")
    p.add_argument("--device-id", type=lambda s: int(s, 0), default=0x78)
    p.add_argument("--flash-size", type=int, default=512 * 1024)
    p.add_argument("--power-on-after", type=float, default=0)
    p.add_argument("--flash-out")
    p.add_argument("--data-out")
    args = p.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.islink(args.port):
        os.remove(args.port)
    os.symlink(os.ttyname(slave), args.port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    board = Board(args, lambda b: os.write(master, b))
    power_on = time.monotonic() + args.power_on_after
    try:
        while True:
            select.select([master], [], [])
            chunk = os.read(master, 4096)
            # Waits for a lone "U" to stay alone before it is taken as such.
            while select.select([master], [], [], 0.02)[0]:
                chunk += os.read(master, 4096)
            if time.monotonic() >= power_on:
                board.feed(chunk)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.port)


if __name__ == "__main__":
    main()
