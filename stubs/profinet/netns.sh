#!/bin/sh
# Set-up for PROFINET DCP runs with the stand-in PROFINET device (pn_device.py): a veth pair
# pnh0 (program side) / pnd0 (device side), the device end in namespace pndev with the stand-in
# device started on it. The program side goes into namespace pnhost (HOST_NS=pnhost, default) or
# stays in the current namespace (HOST_NS=); either way the program picks pnh0 by its SharpPcap
# index, never the real uplink. pnh0 gets HOST_ADDR so that getIPAddr lists it.
#   stubs/profinet/netns.sh up     (env: HOST_NS, HOST_ADDR, DEV_MAC, DEV_SECONDS, DEV_ARGS, RUN_DIR)
#   ip netns exec pnhost sh -c 'cd bin && MONO_IOMAP=all xvfb-run -a mono --debug IOConfigTool.exe'
#   stubs/profinet/netns.sh down
set -e
HOST_NS=${HOST_NS-pnhost}
HOST_ADDR=${HOST_ADDR:-10.20.0.1/24}
DEV_MAC=${DEV_MAC:-02:0e:cf:00:00:01}
DEV_SECONDS=${DEV_SECONDS:-600}
RUN_DIR=${RUN_DIR:-/tmp/pn-netns}
HERE=$(cd "$(dirname "$0")" && pwd)
host() { if [ -n "$HOST_NS" ]; then ip -n "$HOST_NS" "$@"; else ip "$@"; fi; }
case "$1" in
up)
    mkdir -p "$RUN_DIR"
    ip netns add pndev
    ip -n pndev link set lo up
    ip link add pnh0 type veth peer name pnd0
    ip link set pnd0 netns pndev
    ip -n pndev link set pnd0 address "$DEV_MAC"
    if [ -n "$HOST_NS" ]; then
        ip netns add "$HOST_NS"
        ip -n "$HOST_NS" link set lo up
        ip link set pnh0 netns "$HOST_NS"
    fi
    host addr add "$HOST_ADDR" dev pnh0
    host link set pnh0 up
    ip -n pndev link set pnd0 up
    # shellcheck disable=SC2086
    ip netns exec pndev "$(python3 -c 'import sys; print(sys.executable)')" "$HERE/pn_device.py" --iface pnd0 --seconds "$DEV_SECONDS" $DEV_ARGS \
        > "$RUN_DIR/pn_device.log" 2>&1 &
    echo $! > "$RUN_DIR/pn_device.pid"
    ;;
down)
    if [ -f "$RUN_DIR/pn_device.pid" ]; then
        kill "$(cat "$RUN_DIR/pn_device.pid")" 2>/dev/null || true
        rm -f "$RUN_DIR/pn_device.pid"
    fi
    ip netns del pndev 2>/dev/null || true
    if [ -n "$HOST_NS" ]; then ip netns del "$HOST_NS" 2>/dev/null || true; else ip link del pnh0 2>/dev/null || true; fi
    ;;
*)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
