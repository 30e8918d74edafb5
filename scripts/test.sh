#!/usr/bin/env bash
# Builds and runs the tests: a private MariaDB on 127.0.0.1 with a fresh database made from
# src/Sql/MySQL.sql, the Mono environment of env.sh, and dotnet test under Xvfb.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
source "$root/scripts/env.sh"
export DOTNET_CLI_UI_LANGUAGE=en DOTNET_NOLOGO=1
db=$(mktemp -d)
export MSSQLDRV_TEST_PORT=${MSSQLDRV_TEST_PORT:-$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])' 2>/dev/null || echo 33306)}
trap 'bash "$root/scripts/mariadb.sh" stop "$db"; rm -rf "$db"' EXIT
bash "$root/scripts/mariadb.sh" start "$db" "$MSSQLDRV_TEST_PORT"
xvfb-run -a dotnet test "$root/tests/MSSQLDrvDotNet.Tests" "$@"
