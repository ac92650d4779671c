#!/usr/bin/env bash
# Builds everything, starts PostgreSQL (db/), the stand-in server and the three sites, runs all the tests
# under Mono, and stops what it started.
set -e
. "$(dirname "$0")/env.sh"
cd "$ROOT"
bash scripts/install.sh
dotnet build CyriFen.sln -nologo -v q
trap 'bash scripts/stop.sh' EXIT
bash scripts/stop.sh
bash scripts/run.sh
NUGET=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
set +e
mono "$NUGET/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -parallel none -xml "$RUN/results.xml" "$@"
rc=$?
python3 - "$RUN/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $rc
