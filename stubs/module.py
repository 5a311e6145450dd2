#!/usr/bin/env python3
"""Stand-in for the Bluetooth serial module (no module is attached to these machines).

python3 stubs/module.py LINK serves the module's framed protocol on a pseudo-terminal linked at
LINK (a name starting with /dev/ttyUSB, so the program lists it). Like the module, it hears only
frames sent at its own line settings. After each request it answers, it prints its state.
Mono opens the pseudo-terminal only with stubs/ptyserial.so preloaded.
"""
import fcntl
import os
import signal
import struct
import sys
import tty

BAUDS = [2400, 4800, 7200, 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600]
PARITIES = ["none", "even", "odd"]
TCGETS2 = 0x802C542A
CSTOPB, PARODD, CMSPAR = 0o100, 0o1000, 0o10000000000


def line_of(fd):
	"""Speed, parity (0 none, 1 even, 2 odd) and stop bits the program set on the line."""
	t = fcntl.ioctl(fd, TCGETS2, bytes(44))
	cflag, speed = struct.unpack_from("I", t, 8)[0], struct.unpack_from("I", t, 40)[0]
	parity = 0 if not cflag & CMSPAR else 2 if cflag & PARODD else 1
	return [speed, parity, 2 if cflag & CSTOPB else 1]


def frame(kind, op, payload):
	head = [kind, op, len(payload) & 255, len(payload) >> 8]
	return bytes([2] + head + [sum(head) & 255]) + payload + b"\3"


class Module:
	def __init__(self):
		self.name, self.pin, self.filter = "VS-BT001", "0000", 0
		self.line = [115200, 0, 1]
		self.pending = list(self.line)

	def answer(self, op, payload):
		"""The confirm payload for a request, or None for an unknown opcode."""
		reply = b"\0"
		if op == 0x03:
			reply += bytes([len(self.name)]) + self.name.encode("latin-1")
		elif op == 0x04:
			self.name = payload[1:payload[0]].decode("latin-1")
		elif op == 0x16:
			reply += bytes([len(self.pin)]) + self.pin.encode("latin-1")
		elif op == 0x17:
			self.pin = payload[1:1 + payload[0]].decode("latin-1")
		elif op == 0x23:
			self.pending[0] = BAUDS[payload[0]]
		elif op == 0x48:
			self.pending[1:] = [payload[0], payload[1] + 1]
		elif op == 0x4E:
			self.filter = payload[0]
		elif op != 0x26:
			return None
		return reply

	def state(self):
		baud, parity, stop = self.line
		return f"name={self.name} pin={self.pin} line={baud},{PARITIES[parity]},{stop} filter={self.filter}"

	def serve(self, master):
		buf = bytearray()
		while True:
			data = os.read(master, 4096)
			if line_of(master) != self.line:
				buf.clear()
				continue
			buf += data
			while 2 in buf:
				del buf[:buf.index(2)]
				if len(buf) < 6:
					break
				if buf[5] != sum(buf[1:5]) & 255:
					del buf[0]
					continue
				end = 6 + (buf[3] | buf[4] << 8)
				if len(buf) <= end:
					break
				request, buf[:end + 1] = bytes(buf[:end + 1]), b""
				reply = self.answer(request[2], request[6:end]) if request[1] == 0x52 and request[end] == 3 else None
				if reply is not None:
					os.write(master, frame(0x43, request[2], reply))
					if request[2] == 0x26:
						self.line = list(self.pending)
					print(self.state(), flush=True)


def main():
	link = sys.argv[1]
	master, slave = os.openpty()
	tty.setraw(slave)
	os.symlink(os.ttyname(slave), link)
	signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
	try:
		print("ready " + link, flush=True)
		Module().serve(master)
	except KeyboardInterrupt:
		pass
	finally:
		os.unlink(link)


if __name__ == "__main__":
	main()
