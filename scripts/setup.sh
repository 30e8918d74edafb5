#!/usr/bin/env bash
# Installs what the build, the tests and the example need on Debian: Mono, MariaDB, Xvfb, gcc and
# the locale ru_RU.windows1251, whose codeset name makes Mono's Encoding.Default windows-1251.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=""
for p in mono-complete mariadb-server xvfb xauth locales gcc; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -qq
    apt-get install -y -qq $need >/dev/null
fi
if ! locale -a 2>/dev/null | grep -qx "ru_RU.windows1251"; then
    f=$(mktemp)
    zcat /usr/share/i18n/charmaps/CP1251.gz | sed 's/^<code_set_name> CP1251/<code_set_name> windows-1251/' > "$f"
    localedef -i ru_RU -f "$f" ru_RU.windows1251 || [ $? -eq 1 ]
    rm -f "$f"
fi
