#!/usr/bin/env bash
# db.sh start|stop|reset: the project's own PostgreSQL cluster (as the postgres user, on 127.0.0.1:$PGPORT)
# with db/ and the SQL Server compat script loaded into the database "cyrifen".
set -e
. "$(dirname "$0")/env.sh"
DATA=$RUN/pg
pg() { su postgres -s /bin/bash -c "$*"; }
load() {
  pg "$PGBIN/psql -q -h 127.0.0.1 -p $PGPORT -d postgres -c 'drop database if exists cyrifen' -c 'create database cyrifen'"
  for f in "$ROOT"/stubs/SqlStandIn/compat.sql "$ROOT"/db/*.sql; do
    [ -f "$f" ] && pg "$PGBIN/psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -p $PGPORT -d cyrifen -f '$f'" >/dev/null
  done
}
case "$1" in
  start)
    chown postgres "$RUN"
    if [ ! -f "$DATA/PG_VERSION" ]; then
      pg "$PGBIN/initdb -A trust -U postgres -D $DATA" >/dev/null
    fi
    pg "$PGBIN/pg_ctl -D $DATA -l $RUN/pg.log -o \"-c listen_addresses=127.0.0.1 -p $PGPORT -k /tmp\" -w start" >/dev/null
    load ;;
  reset) load ;;
  stop) [ -f "$DATA/postmaster.pid" ] && pg "$PGBIN/pg_ctl -D $DATA -m fast -w stop" >/dev/null || true ;;
  *) echo "usage: $0 start|stop|reset"; exit 2 ;;
esac
