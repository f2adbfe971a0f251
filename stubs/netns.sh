#!/bin/sh
# Stand-in for a network: runs the given command in a private network namespace whose multicast stays on loopback.
exec unshare -n sh -c 'ip link set lo up multicast on && ip route add 224.0.0.0/4 dev lo && exec "$@"' sh "$@"
