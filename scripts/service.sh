#!/usr/bin/env bash
# Starts or stops the order service (002_TelOrderAuto) under Debian's mono-service: bash scripts/service.sh start|stop.
# Its pid is in $RUN/service.pid, its console in $RUN/service.log, its own logs under the exe's Temp/ folder.
. "$(dirname "$0")/env.sh"
BIN="$ROOT/002_TelOrderAuto/bin/Debug/net48"
PID="$RUN/service.pid"
case "$1" in
  start)
    [ -f "$BIN/TelOrderAuto.exe" ] || dotnet build "$ROOT/002_TelOrderAuto/TelOrderAuto.csproj" -nologo -v q || exit 1
    kill -0 "$(cat "$PID" 2>/dev/null)" 2>/dev/null && { echo "TelOrderAuto already running"; exit 0; }
    rm -f "$PID"
    setsid mono-service --no-daemon -l:"$PID" -d:"$BIN" -n:MainServ "$BIN/TelOrderAuto.exe" </dev/null >>"$RUN/service.log" 2>&1 &
    for i in $(seq 20); do [ -s "$PID" ] && kill -0 "$(cat "$PID")" 2>/dev/null && break; sleep 0.5; done
    kill -0 "$(cat "$PID" 2>/dev/null)" 2>/dev/null && echo "TelOrderAuto started (pid $(cat "$PID"))" || { echo "TelOrderAuto did not start, see $RUN/service.log"; exit 1; } ;;
  stop)
    [ -s "$PID" ] || exit 0
    P=$(cat "$PID")
    kill "$P" 2>/dev/null
    for i in $(seq 20); do kill -0 "$P" 2>/dev/null || break; sleep 0.5; done
    kill -0 "$P" 2>/dev/null && kill -9 "$P"
    rm -f "$PID"; echo "TelOrderAuto stopped" ;;
  *) echo "usage: $0 start|stop"; exit 1 ;;
esac
