#!/usr/bin/env bash
# Builds the solution, then runs the tests inside a private network namespace that stands in for
# the router: its kernel answers echo requests to 198.51.100.1 and .2, nothing else on that /24
# answers, and no other range has a route, so no ping leaves the namespace.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build PbrClient.slnx
unshare --net bash -euo pipefail -c '
ip link set lo up
ip link add pbr0 type veth peer name pbr1
ip addr add 198.51.100.1/24 dev pbr0
ip addr add 198.51.100.2/24 dev pbr0
ip link set pbr0 up
ip link set pbr1 up
dotnet test --no-build tests/Pbr.Core.Tests'
