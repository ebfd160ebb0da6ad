#!/usr/bin/env bash
# Builds the tests, then runs them in a network namespace of their own: loopback up and multicast
# (224.0.0.0/4) routed to it, so no test traffic leaves this machine. Needs root.
set -euo pipefail
cd "$(dirname "$0")"

dotnet build GarriTor.Network.Tests.csproj

ns="garritor-tests-$$"
ip netns add "$ns"
trap 'ip netns delete "$ns"' EXIT
ip netns exec "$ns" ip link set lo up
ip netns exec "$ns" ip route add 224.0.0.0/4 dev lo src 127.0.0.1
ip netns exec "$ns" dotnet test GarriTor.Network.Tests.csproj --no-build "$@"
