#!/usr/bin/env bash
# Builds SmartSM and runs its tests from a clean checkout: installs what is missing from Debian
# (Mono, Xvfb, MariaDB), starts MariaDB for the smGetAuthorization tests (scripts/mariadb.sh; stopped at
# the end), then runs the xunit tests (net48, under Mono) inside xvfb-run.
set -euo pipefail
cd "$(dirname "$0")/.."

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v xvfb-run >/dev/null || need+=(xvfb)
command -v xauth >/dev/null || need+=(xauth)
command -v mariadbd >/dev/null || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
if [ ${#need[@]} -gt 0 ]; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

trap smartsm_mariadb_stop EXIT
. scripts/mariadb.sh

xvfb-run -a dotnet test tests/SmartSM.Tests "$@"
