#!/usr/bin/env bash
# Starts PostgreSQL on localhost:5432 with trust authentication for local connections (the code's
# connection string stays as it is), then creates the database jahamina afresh from db/schema.sql.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
data=${JAHAMINA_PGDATA:-/tmp/jahamina-pgdata}
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

if ! "$bin/pg_isready" -q -h localhost -p 5432; then
  [ -s "$data/PG_VERSION" ] || as_postgres "$bin/initdb" -D "$data" -U postgres -A trust >/dev/null
  as_postgres "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w start \
    -o "-p 5432 -k /tmp -c listen_addresses=localhost" >/dev/null
fi
psql="env PGOPTIONS=-cclient_min_messages=warning $bin/psql -q -h localhost -p 5432 -U postgres -v ON_ERROR_STOP=1"
$psql -c "drop database if exists jahamina with (force)" -c "create database jahamina"
$psql -d jahamina -f "$here/schema.sql"
echo "PostgreSQL ready: database jahamina on localhost:5432"
