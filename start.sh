#!/usr/bin/env bash
# Starts syneRia (bin/syneRia.exe, built by build.sh) under Mono with the stand-ins from stubs/.
# Without an X display it runs itself under Xvfb with a tray host (trayer), so the tray icon shows.
# Extra arguments go to syneRia.exe, e.g. `bash start.sh -framework_traceEnabled`.
set -u
cd "$(dirname "$0")"
if [ -z "${DISPLAY:-}" ]; then
	exec xvfb-run -a -s "-screen 0 1024x768x24" env SYNERIA_TRAY=1 bash "$0" "$@"
fi
pids=()
trap 'kill "${pids[@]}" 2>/dev/null' EXIT
if [ -n "${SYNERIA_TRAY:-}" ]; then
	# The tray host must run before the icon is made visible.
	trayer --edge top --align right --widthtype request --height 32 --SetDockType true \
		--SetPartialStrut true --transparent false --tint 0x808080 & pids+=($!)
	sleep 1
fi
args=()
# Stand-ins from stubs/, each with the start argument that points the program at it:
# Update server (stubs/updateserver: program status, application specification, AutoUpdate.exe):
# It stops 5 s after the program, so that the updater started at the program's end can still fetch from it.
(trap 'sleep 5; kill $srv' TERM; python3 -m http.server --bind 127.0.0.1 18008 --directory stubs/updateserver >/dev/null 2>&1 & srv=$!; wait) & pids+=($!)
args+=(-pluginManager_programStatusLocation=http://127.0.0.1:18008/programStatus.xml)
# rFactor match server (stubs/rfactor/matchserver.py, 127.0.0.1:34385/34382, data stubs/rfactor/match.json):
python3 stubs/rfactor/matchserver.py >/dev/null & pids+=($!)
args+=(-rFactorUtil_matchUrl=127.0.0.1)
# LFS statistics service (stubs/lfs/statsserver.py, 127.0.0.1:18010, data stubs/lfs/hosts.json); the game stand-in is stubs/lfs/LFS:
python3 stubs/lfs/statsserver.py 18010 >/dev/null & pids+=($!)
args+=(-lfsUtil_statsUrl=http://127.0.0.1:18010/pubstat/get_stat2.php)
MONO_IOMAP=all mono bin/syneRia.exe "${args[@]}" "$@"
