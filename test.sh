#!/usr/bin/env bash
# Builds src/ and tests/ and runs the tests under Mono, with the serial-line shim preloaded so that
# Mono's SerialPort can open the stand-in board's pseudo-terminal.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p build
gcc -shared -fPIC -o build/serial-lines.so stubs/serial-lines.c -ldl
LD_PRELOAD="$PWD/build/serial-lines.so" dotnet test tests/GarveNia.Tests.csproj
