#!/usr/bin/env bash
# Raccoon's two commands (they install nothing; see README.md for what to install first):
#   ./raccoon.sh test    build everything, set up the stand-ins, run the tests, stop what it started
#   ./raccoon.sh start   build everything, set up the stand-ins, run Raccoon here (Enter stops it)
# The set-up: a PostgreSQL cluster of its own under .run/ (port 54329), src/sql loaded into its
# databases, stubs/SqlServer on 127.0.0.1:14330 and stubs/Broker on 127.0.0.1:4002, reading the
# prices and bars files in .run/ (copied from stubs/Broker; edit them to move the prices).
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
PGPORT=54329
# LANG: one culture for the dates in its log lines and file names; MONO_IOMAP: its log paths use backslashes.
export MONO_IOMAP=all RACCOON_RUN=$RUN PGHOST=127.0.0.1 PGPORT=$PGPORT PGUSER=postgres
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
PIDS=()

as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

stop_all() {
  for pid in "${PIDS[@]}"; do kill "$pid" 2>/dev/null || true; done
  [ -d "$RUN/pgdata" ] && as_postgres "$PGBIN/pg_ctl" -D "$RUN/pgdata" -m fast stop >/dev/null 2>&1 || true
}

wait_port() {
  for _ in $(seq 1 100); do (: <"/dev/tcp/127.0.0.1/$1") 2>/dev/null && return 0; sleep 0.2; done
  echo "nothing answers on port $1" >&2; return 1
}

set_up() {
  dotnet build "$ROOT/tests/Raccoon.Tests" -nologo -v q
  dotnet build "$ROOT/stubs/SqlServer" -nologo -v q
  dotnet build "$ROOT/stubs/Broker" -nologo -v q
  mkdir -p "$ROOT/logs/RaccoonDevLogs"
  rm -rf "$RUN" && mkdir -p "$RUN/pgdata"
  [ "$(id -u)" = 0 ] && chown -R postgres "$RUN"
  cp "$ROOT/stubs/Broker/prices.csv" "$ROOT/stubs/Broker/bars.csv" "$RUN/"
  chmod a+rw "$RUN/prices.csv" "$RUN/bars.csv"

  trap stop_all EXIT
  as_postgres "$PGBIN/initdb" -D "$RUN/pgdata" -U postgres --auth=trust -E UTF8 --no-locale >/dev/null
  as_postgres "$PGBIN/pg_ctl" -D "$RUN/pgdata" -l "$RUN/postgres.log" -w \
    -o "-p $PGPORT -k $RUN -c listen_addresses=127.0.0.1" start >/dev/null
  for db in RaccoonDev Historical_Dev; do
    psql -q -c "CREATE DATABASE \"$db\""
    psql -q -d "$db" -v ON_ERROR_STOP=1 -f "$ROOT/src/sql/$db.sql"
  done

  dotnet "$ROOT/stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll" 14330 \
    "Host=127.0.0.1;Port=$PGPORT;Username=postgres" >"$RUN/sqlserver.log" 2>&1 &
  PIDS+=($!)
  dotnet "$ROOT/stubs/Broker/bin/Debug/net10.0/Broker.dll" 4002 "$RUN/prices.csv" "$RUN/bars.csv" >"$RUN/broker.log" 2>&1 &
  PIDS+=($!)
  wait_port 14330
  wait_port 4002
}

case "${1:-}" in
  test)
    set_up
    LANG=en_GB.UTF-8 dotnet test "$ROOT/tests/Raccoon.Tests" --no-build -nologo "${@:2}"
    ;;
  start)
    set_up
    cd "$ROOT"
    LANG=en_GB.UTF-8 mono "$ROOT/src/bin/Debug/net48/Raccoon.exe"
    ;;
  *)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
