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
MONO_IOMAP=all xvfb-run -a -s "+xinerama -screen 0 1024x768x24 -screen 1 1024x768x24" \
	mono $tests/xunit.console.exe $tests/syneRia.Tests.dll -noshadow -noappdomain "$@"
