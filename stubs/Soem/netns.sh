#!/bin/sh
# Set-up for EtherCAT runs with the Soem stand-in (which sends nothing): a network namespace with a
# veth pair whose end ec0 carries an IPv4 address, so the adapter the page picks (by its SharpPcap
# index) has an address for the generated slave IPs and the EoE source IP. Never the real uplink.
#   stubs/Soem/netns.sh up     (env: NS=ecat, ADDR=10.10.0.1/24)
#   ip netns exec ecat sh -c 'cd bin && MONO_IOMAP=all xvfb-run -a mono --debug IOConfigTool.exe'
#   stubs/Soem/netns.sh down
set -e
NS=${NS:-ecat}
ADDR=${ADDR:-10.10.0.1/24}
case "$1" in
up)
    ip netns add "$NS"
    ip -n "$NS" link set lo up
    ip -n "$NS" link add ec0 type veth peer name ec1
    ip -n "$NS" addr add "$ADDR" dev ec0
    ip -n "$NS" link set ec0 up
    ip -n "$NS" link set ec1 up
    ;;
down)
    ip netns del "$NS"
    ;;
*)
    echo "usage: $0 up|down" >&2
    exit 2
    ;;
esac
