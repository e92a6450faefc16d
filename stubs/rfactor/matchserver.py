#!/usr/bin/env python3
"""Stands in for the rFactor match server (the public host of Constants.MatchUrl) that the rFactor
utilities module (010) asks for the server list and for the servers its buddies are on.

usage: matchserver.py [DATAFILE] [HOST]   (defaults: match.json beside this file, 127.0.0.1)

Answers on HOST, TCP port 34385 (server list) and 34382 (buddies), from DATAFILE, read anew for
every request (JSON: {"servers": [...], "buddies": {"name": "ip:port"}}; a buddy not listed is
offline). Server fields: ip, port, mod, game, track, aids (names of AIDS), globalPing, players,
maxPlayers, ai, session (SESSIONS), passworded, racecast, carClasses, timeLeft (s), laps (null: none).
"""
import json, os, socketserver, struct, sys, threading

RECORD_LENGTH = 619
AIDS = {"tractionControl": 0x1, "antiLockBraking": 0x2, "stabilityControl": 0x4, "autoShift": 0x8,
        "autoClutch": 0x10, "invulnerability": 0x20, "oppositeLock": 0x40, "steeringHelp": 0x80,
        "brakingHelp": 0x100, "spinRecovery": 0x200, "autoPitstop": 0x400}
SESSIONS = {"practice": 1, "qualify": 5, "warmup": 6, "race": 7}

data_file = sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "match.json")
host = sys.argv[2] if len(sys.argv) > 2 else "127.0.0.1"


def load():
    with open(data_file) as f:
        return json.load(f)


def put_string(record, offset, size, text):
    raw = text.encode("latin-1")[:size - 1]
    record[offset:offset + len(raw)] = raw


def server_record(s):
    """One record as RFactorUtil.refreshServersInfo reads it (offsets of its comments)."""
    r = bytearray(RECORD_LENGTH)
    r[11:15] = bytes(int(part) for part in s["ip"].split("."))
    r[19:21] = struct.pack("<H", s["port"])
    put_string(r, 23, 20, s["mod"])
    put_string(r, 43, 28, s["game"])
    put_string(r, 71, 32, s["track"])
    r[199:201] = struct.pack("<H", sum(AIDS[a] for a in s.get("aids", [])))
    r[201:203] = struct.pack("<H", s.get("globalPing", 0))
    r[205], r[206], r[207] = s["players"], s["maxPlayers"], s.get("ai", 0)
    r[208] = SESSIONS[s["session"]] << 4 | (0x02 if s.get("passworded") else 0) | (0x04 if s.get("racecast") else 0)
    put_string(r, 211, 400, "".join("|" + c for c in s.get("carClasses", [])))
    r[615:617] = struct.pack("<H", s.get("timeLeft", 0))
    laps = s.get("laps")
    r[617], r[618] = (0xF0, 0xFF) if laps is None else ((laps & 0xF) << 4, laps >> 4)
    return bytes(r)


def read_exactly(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise EOFError
        data += chunk
    return data


class ServersHandler(socketserver.BaseRequestHandler):
    def handle(self):
        if read_exactly(self.request, 4) != b"\xff\xff\x01\x00":
            return
        servers = load()["servers"]
        self.request.sendall(struct.pack("<HH", len(servers), RECORD_LENGTH) + b"".join(server_record(s) for s in servers))


class BuddiesHandler(socketserver.BaseRequestHandler):
    def handle(self):
        buddies = load().get("buddies", {})
        for _ in range(read_exactly(self.request, 1)[0]):
            name = read_exactly(self.request, read_exactly(self.request, 1)[0])[:-1].decode("latin-1")
            answer = bytes(6)
            if name in buddies:
                ip, port = buddies[name].split(":")
                answer = bytes(int(part) for part in ip.split(".")) + struct.pack("<H", int(port))
            self.request.sendall(answer)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


if __name__ == "__main__":
    servers = [Server((host, 34385), ServersHandler), Server((host, 34382), BuddiesHandler)]
    for s in servers:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    print("rFactor match server stand-in on %s:34385/34382, data %s" % (host, data_file), flush=True)
    threading.Event().wait()
