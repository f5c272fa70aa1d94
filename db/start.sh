#!/usr/bin/env bash
# Starts the project's own MariaDB on 127.0.0.1:${DB_PORT:-3307} with its data under .db/
# (lower_case_table_names=1: the code spells table names in both cases), creates the database
# and user that the settings name, and loads db/schema.sql and any further SQL files given.
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)
port=${DB_PORT:-3307}
data=$top/.db/data
sock=$top/.db/mysqld.sock
if ! mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1; then
  if [ ! -d "$data/mysql" ]; then
    mkdir -p "$data"
    mariadb-install-db --user=root --datadir="$data" --lower-case-table-names=1 --auth-root-authentication-method=socket >/dev/null
  fi
  mariadbd --user=root --datadir="$data" --socket="$sock" --port="$port" --bind-address=127.0.0.1 \
    --lower-case-table-names=1 --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
    --pid-file="$top/.db/mysqld.pid" --log-error="$top/.db/mysqld.log" --skip-log-bin 2>>"$top/.db/mysqld.log" &
  for _ in $(seq 60); do mariadb-admin --socket="$sock" -uroot ping >/dev/null 2>&1 && break; sleep 0.5; done
fi
sql() { mariadb --socket="$sock" -uroot "$@"; }
sql -e "CREATE DATABASE IF NOT EXISTS backend CHARACTER SET utf8mb4;
  CREATE USER IF NOT EXISTS 'backend'@'127.0.0.1' IDENTIFIED BY 'backend';
  CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
  GRANT ALL ON backend.* TO 'backend'@'127.0.0.1';
  GRANT ALL ON backend.* TO 'backend'@'localhost';"
for f in "$top/db/schema.sql" "$@"; do sql --default-character-set=utf8mb4 backend < "$f"; done
echo "MariaDB ready on 127.0.0.1:$port (database backend)"
