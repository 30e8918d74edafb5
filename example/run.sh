#!/usr/bin/env bash
# Starts the example, the host's part: builds it, starts a private MariaDB on 127.0.0.1
# (scripts/mariadb.sh), writes the stand-in installation (stubs/HostInstall.cs) into a temporary
# folder and Mono's registry, and runs the example with the environment of scripts/env.sh, under
# Xvfb when there is no display. Arguments go to the example: --config shows the settings panel.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
if [ -z "${DISPLAY:-}" ]; then
    exec xvfb-run -a bash "$0" "$@"
fi
source "$root/scripts/env.sh"
export DOTNET_CLI_UI_LANGUAGE=en DOTNET_NOLOGO=1
dotnet build "$root/example" -v q -clp:ErrorsOnly
out="$root/example/bin/Debug/net48"
mcs -nologo -r:System.Windows.Forms.dll -r:"$out/MSSQLDrvDotNet.dll" -out:"$root/build/HostInstall.exe" "$root/stubs/HostInstall.cs"
tmp=$(mktemp -d)
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
trap 'bash "$root/scripts/mariadb.sh" stop "$tmp/db"; rm -rf "$tmp"' EXIT
bash "$root/scripts/mariadb.sh" start "$tmp/db" "$port" >/dev/null
MONO_PATH="$out" mono "$root/build/HostInstall.exe" "$tmp/install" "$port"
mono "$out/Example.exe" "$@"
