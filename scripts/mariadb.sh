#!/usr/bin/env bash
# Starts or stops a private MariaDB server for the tests and the example, on 127.0.0.1.
#   scripts/mariadb.sh start DIR PORT   makes DIR (data, socket, log), starts the server, makes the
#                                       login drv/drv and a fresh database "power" from src/Sql/MySQL.sql
#   scripts/mariadb.sh stop DIR         stops the server started in DIR
set -euo pipefail
here=$(cd "$(dirname "$0")/.." && pwd)
cmd=$1; dir=$2
case "$cmd" in
start)
    port=$3
    mkdir -p "$dir"
    if [ ! -d "$dir/data/mysql" ]; then
        mariadb-install-db --no-defaults --datadir="$dir/data" --user="$(id -un)" \
            --lower-case-table-names=1 --auth-root-authentication-method=normal >"$dir/install.log" 2>&1
    fi
    mariadbd --no-defaults --datadir="$dir/data" --socket="$dir/sock" --pid-file="$dir/pid" \
        --bind-address=127.0.0.1 --port="$port" --user="$(id -un)" --lower-case-table-names=1 \
        --log-error="$dir/error.log" --skip-log-bin &
    for _ in $(seq 60); do
        mariadb-admin --no-defaults --socket="$dir/sock" -uroot ping >/dev/null 2>&1 && break
        sleep 0.5
    done
    mariadb --no-defaults --socket="$dir/sock" -uroot <<SQL
DELETE FROM mysql.global_priv WHERE User='';
FLUSH PRIVILEGES;
DROP DATABASE IF EXISTS power;
CREATE DATABASE power CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'drv'@'%' IDENTIFIED BY 'drv';
GRANT ALL PRIVILEGES ON *.* TO 'drv'@'%';
FLUSH PRIVILEGES;
SQL
    if [ -f "$here/src/Sql/MySQL.sql" ]; then
        mariadb --no-defaults --socket="$dir/sock" -uroot power <"$here/src/Sql/MySQL.sql"
    fi
    ;;
stop)
    mariadb-admin --no-defaults --socket="$dir/sock" -uroot shutdown >/dev/null 2>&1 || true
    ;;
esac
