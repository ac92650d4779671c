#!/usr/bin/env bash
# Starts what the built program runs on: PostgreSQL with db/, the stand-in server (stubs/StandIn), the three sites.
set -e
. "$(dirname "$0")/env.sh"
cd "$ROOT"
bash scripts/db.sh start
nohup mono stubs/StandIn/bin/Debug/net48/StandIn.exe $STANDIN_PORT > "$RUN/standin.log" 2>&1 &
echo $! > "$RUN/standin.pid"
bash scripts/sites.sh start
