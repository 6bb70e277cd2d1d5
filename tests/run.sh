#!/usr/bin/env bash
# The one test command: builds everything and runs every test against the stand-ins.
# On a fresh machine (as root) it installs what is missing (mono-complete, mariadb-server), starts MariaDB and
# the stand-ins (stubs/StandIns), loads src/Sql/schema.sql into a fresh database, runs `dotnet test` (the net48
# tests run under Mono) and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$PWD
DB=accompanypc

# One run at a time on this machine: the stand-ins' ports and the database are shared.
exec 9>/tmp/accompanypc-test.lock
flock 9

missing=()
command -v mono >/dev/null || missing+=(mono-complete)
command -v mariadbd >/dev/null || missing+=(mariadb-server)
if [ ${#missing[@]} -gt 0 ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
fi

started_db=
standin_pid=
cleanup() {
    [ -n "$standin_pid" ] && kill "$standin_pid" 2>/dev/null && wait "$standin_pid" 2>/dev/null || true
    [ -n "$started_db" ] && mysqladmin shutdown 2>/dev/null || true
}
trap cleanup EXIT

if ! mysqladmin ping --silent >/dev/null 2>&1; then
    mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld 2>/dev/null || true
    (mysqld_safe --skip-syslog >/dev/null 2>&1 &)
    started_db=1
    for _ in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
fi

mysql -e "DROP DATABASE IF EXISTS $DB; CREATE DATABASE $DB CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;"
mysql "$DB" < src/Sql/schema.sql

dotnet build stubs/StandIns -nologo -v q -o /tmp/accompanypc-standins >/dev/null
STANDIN_MYSQL="Server=/run/mysqld/mysqld.sock;Protocol=Unix;User ID=root;Database=$DB;CharacterSet=utf8mb4" \
    dotnet /tmp/accompanypc-standins/StandIns.dll > /tmp/accompanypc-standins.log 2>&1 &
standin_pid=$!
for _ in $(seq 60); do (exec 3<>/dev/tcp/127.0.0.1/18090) 2>/dev/null && break; sleep 0.5; done

dotnet test tests/AccompanyPC.Tests -nologo "$@"
