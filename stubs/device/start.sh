#!/bin/bash
# Part of the device stand-in: starts the stand-in and the toolkit connected to it.
# Builds the LD_PRELOAD shim (bin/ptyshim.so, ignored by git) and both programs, makes the socat
# pseudo-terminal pair /tmp/ttyGSAT0 (toolkit) <-> /tmp/ttyGSAT1 (stand-in), starts the stand-in,
# then runs the toolkit with --port /tmp/ttyGSAT0 --baud 115200. Everything stops when the toolkit
# exits. GSAT_BT_PORT (default 47811) is the loopback port of the stand-in's Bluetooth link.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
ROOT="$DIR/../.."
export GSAT_BT_PORT="${GSAT_BT_PORT:-47811}"

mkdir -p "$DIR/bin"
gcc -shared -fPIC -o "$DIR/bin/ptyshim.so" "$DIR/ptyshim.c" -ldl
dotnet build -v q -nologo "$DIR/DeviceStandIn.csproj"
dotnet build -v q -nologo "$ROOT/GSatMicroToolkit/GSatMicroToolkit.csproj"

PIDS=()
trap 'kill "${PIDS[@]}" 2>/dev/null' EXIT
rm -f /tmp/ttyGSAT0 /tmp/ttyGSAT1
socat pty,raw,echo=0,link=/tmp/ttyGSAT0 pty,raw,echo=0,link=/tmp/ttyGSAT1 &
PIDS+=($!)
while [ ! -e /tmp/ttyGSAT0 ] || [ ! -e /tmp/ttyGSAT1 ]; do sleep 0.1; done

mono "$DIR/bin/Debug/net48/DeviceStandIn.exe" /tmp/ttyGSAT1 &
PIDS+=($!)

cd "$ROOT/GSatMicroToolkit/bin/Debug/net48"
MONO_IOMAP=all LD_PRELOAD="$DIR/bin/ptyshim.so" mono GSatMicroToolkit.exe --port /tmp/ttyGSAT0 --baud 115200
