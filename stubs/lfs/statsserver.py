#!/usr/bin/env python3
"""Stands in for the public LFS statistics service (Constants.StatsUrl) that the LFS utilities
module (005) asks for the host list and for a racer name check.

usage: statsserver.py [PORT] [DATAFILE]   (defaults: 18010, hosts.json beside this file)

Answers on 127.0.0.1:PORT (0: a free port), on any path, from DATAFILE, read anew for every request;
prints "port N" once it listens. JSON: {"servers": [...], "registered": ["name", ...]}.
  ?action=hosts            the binary host list LfsUtil.refreshBuddiesInfo reads, per server: name,
                           type ("S1 0.3", "S1 0.5", "S2"), version ("0.5"), letter, testId, track
                           (TRACKS), layout, reversed, maxPlayers, cars (CARS), rules (RULES), laps
                           (0-100, then 110-1000 by tens) or hours (1-48), qualifyMinutes, racers.
  ?action=pst&racer=NAME   "no valid username" unless NAME is registered or racing on a server.
"""
import http.server, json, os, struct, sys, urllib.parse

TYPES = ["S1 0.3", "S1 0.5", "S2"]
TRACKS = ["Blackwood", "SouthCity", "FernBay", "Autocross", "Kyoto", "Westhill", "Aston"]
CARS = ["XFG", "XRG", "XRT", "RB4", "FXO", "LX4", "LX6", "MRT", "UF1", "RAC", "FZ5", "FOX", "XFR", "UFR", "FO8", "FXR", "XRR", "FZR"]
RULES = ["vote", "select", "qualify", "private", "modified", "midRaceJoin", "mustPit"]

port = int(sys.argv[1]) if len(sys.argv) > 1 else 18010
data_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "hosts.json")


def load():
    with open(data_file) as f:
        return json.load(f)


def padded(text, size):
    return text.encode("latin-1")[:size].ljust(size, b"\0")


def race_length(s):
    if "hours" in s:
        return 190 + s["hours"]
    laps = s.get("laps", 0)
    return laps if laps <= 100 else 100 + (laps - 100) // 10


def host_record(s):
    info = bytes([TYPES.index(s["type"]), round(float(s["version"]) * 10), ord(s["letter"]), s.get("testId", 0),
                  TRACKS.index(s["track"]), s.get("layout", 0), 1 if s.get("reversed") else 0, s["maxPlayers"]])
    info += struct.pack("<II", sum(1 << CARS.index(c) for c in s.get("cars", [])), sum(1 << RULES.index(r) for r in s.get("rules", [])))
    info += bytes([race_length(s), s.get("qualifyMinutes", 0), 0, 0])
    racers = s.get("racers", [])
    return padded(s["name"], 32) + info + bytes([len(racers)]) + b"".join(padded(r, 24) for r in racers)


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        query = urllib.parse.parse_qs(urllib.parse.urlparse(self.path).query)
        action = query.get("action", [""])[0]
        data = load()
        if action == "hosts":
            body, kind = b"".join(host_record(s) for s in data["servers"]), "application/octet-stream"
        elif action == "pst":
            known = set(data.get("registered", [])) | {r for s in data["servers"] for r in s.get("racers", [])}
            racer = query.get("racer", [""])[0]
            body, kind = (racer + " races in LFS.\n" if racer in known else "pst: no valid username\n").encode("latin-1"), "text/plain"
        else:
            self.send_error(400, "unknown action")
            return
        self.send_response(200)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
print("port", server.server_address[1], flush=True)
server.serve_forever()
