#!/usr/bin/env bash
# Builds and starts the whole program: PostgreSQL with db/, the stand-in server, the three sites and the
# order service. Stop it with scripts/stop.sh.
set -e
. "$(dirname "$0")/env.sh"
cd "$ROOT"
bash scripts/install.sh
dotnet build CyriFen.sln -nologo -v q
bash scripts/stop.sh
bash scripts/run.sh
bash scripts/service.sh start
echo "API and payment site: http://127.0.0.1:$API_PORT/"
echo "Admin site:           http://127.0.0.1:$ADMIN_PORT/Default.aspx"
echo "Member site:          http://127.0.0.1:$MEMBER_PORT/Default.aspx"
