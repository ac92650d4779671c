#!/usr/bin/env bash
# Stops everything scripts/run.sh and scripts/start.sh started.
. "$(dirname "$0")/env.sh"
cd "$ROOT"
[ -f scripts/service.sh ] && bash scripts/service.sh stop
[ -f scripts/sites.sh ] && bash scripts/sites.sh stop
[ -f "$RUN/standin.pid" ] && kill "$(cat "$RUN/standin.pid")" 2>/dev/null; rm -f "$RUN/standin.pid"
bash scripts/db.sh stop
true
