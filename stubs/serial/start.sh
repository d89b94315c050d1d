#!/bin/sh
# Serial stand-in set-up, test runs only: builds the LD_PRELOAD ioctl shim (ttyshim.c), makes a
# pseudo-terminal pair <workdir>/com<N> <-> <workdir>/dev<N> with socat and starts the stand-in
# coupler device (../CouplerDevice) on dev<N>. Run the program with its working directory =
# <workdir> and LD_PRELOAD=<workdir>/ttyshim.so: it opens "com" + N relative to it.
#   usage: start.sh <workdir> <N> [couplers.json]
# Returns once the stand-in serves dev<N>; prints the PIDs it started ("socat <pid>",
# "coupler <pid>"); stop them with kill <pid>.
set -e
WORK=$(cd "${1:?usage: start.sh <workdir> <N> [couplers.json]}" && pwd)
N=${2:?usage: start.sh <workdir> <N> [couplers.json]}
HERE=$(cd "$(dirname "$0")" && pwd)
EXE=${COUPLER_DEVICE:-}
for candidate in "$HERE/../CouplerDevice/bin/Debug/net48/CouplerDevice.exe" "$HERE/../../bin/CouplerDevice.exe"; do
    [ -z "$EXE" ] && [ -f "$candidate" ] && EXE=$candidate
done
[ -n "$EXE" ] || { echo "CouplerDevice.exe not built (or set COUPLER_DEVICE)" >&2; exit 1; }

gcc -shared -fPIC -O2 -o "$WORK/ttyshim.so" "$HERE/ttyshim.c" -ldl

socat pty,raw,echo=0,link="$WORK/com$N" pty,raw,echo=0,link="$WORK/dev$N" >"$WORK/socat$N.log" 2>&1 &
SOCAT=$!
i=0
while [ ! -e "$WORK/com$N" ] || [ ! -e "$WORK/dev$N" ]; do
    i=$((i + 1))
    [ $i -le 50 ] || { kill $SOCAT; echo "socat made no pty pair" >&2; exit 1; }
    sleep 0.1
done

mono "$EXE" ${3:+--settings "$3"} --serial "$WORK/dev$N" >"$WORK/coupler-serial$N.log" 2>&1 &
COUPLER=$!
i=0
until grep -q "^serial .* ready" "$WORK/coupler-serial$N.log" 2>/dev/null; do
    i=$((i + 1))
    if [ $i -gt 300 ] || ! kill -0 $COUPLER 2>/dev/null; then
        kill $SOCAT $COUPLER 2>/dev/null || true; echo "the stand-in coupler did not start on dev$N" >&2; exit 1
    fi
    sleep 0.1
done
echo "socat $SOCAT"
echo "coupler $COUPLER"
