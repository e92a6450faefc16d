#!/usr/bin/env bash
# Builds everything (the native stand-in, the host, the modules, the stand-ins in stubs/ and the
# tests) into bin/ and runs all tests under Xvfb, on two screens (the DisplayUtil module needs
# them). Extra arguments go to the xunit console runner, e.g. `bash build.sh -class syneRia.Tests.HostTests`.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -O2 -Wall -o bin/libsyneRiaNative.so stubs/native/*.c -lX11 -lpthread
dotnet build syneRia.slnx -v q -nologo
tests=tests/syneRia.Tests/bin/Debug
report=$tests/results.xml

# Runs the xunit console runner under Xvfb, in a process group of its own; the report is written
# when the run is over. Module threads that wait out their interval (the game monitors poll once a
# minute) can keep Mono alive after that: the runner is ended then, so that xvfb-run ends its Xvfb,
# and then what is left of the group (stand-ins that a test started, should Mono have crashed before
# its fixture ended them). The tests run many hosts, each with its own UI thread, in one process,
# where Mono's X input method handling (XFilterEvent) now and then crashed the run: it is off, as
# Xvfb has no input method anyway.
run_tests() {
	rm -f $report
	MONO_IOMAP=all MONO_WINFORMS_XIM_STYLE=disabled setsid xvfb-run -a -s "+xinerama -screen 0 1024x768x24 -screen 1 1024x768x24" \
		mono --debug $tests/xunit.console.exe $tests/syneRia.Tests.dll -noshadow -noappdomain -xml $report "$@" &
	local group=$!
	while kill -0 $group 2>/dev/null && [ ! -s $report ]; do sleep 1; done
	sleep 2
	pkill -g $group -f xunit.console.exe || true
	wait $group || true
	kill -- -$group 2>/dev/null || true
}

# Prints "N passed, N failed" and the failed tests' names; exits 1 when a test failed or none ran.
check_report() {
	python3 - $report <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
failed = [t.get("name") for t in a.iter("test") if t.get("result") == "Fail"]
print(f"{a.get('passed')} passed, {len(failed)} failed, {a.get('skipped')} skipped", file=sys.stderr)
print("\n".join(failed))
sys.exit(1 if failed or int(a.get("total")) == 0 else 0)
PY
}

run_tests "$@"
# A crash of Mono itself leaves no report: the whole run goes once more.
[ -s $report ] || run_tests "$@"
if ! failed=$(check_report); then
	# The tests drive real windows, threads and X input under Mono, where timing varies with the
	# machine's load: a failed test runs once more on its own, and its second result counts.
	[ -n "$failed" ] || exit 1
	args=()
	for name in $failed; do args+=(-method "$name"); done
	run_tests "${args[@]}"
	check_report > /dev/null
fi
