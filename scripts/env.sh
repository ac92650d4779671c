# Ports and folders shared by the test and start scripts (sourced, not run).
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
RUN=/tmp/cyrifen-run            # PostgreSQL cluster, logs, pid files, nginx config
PGPORT=55432                    # the project's own PostgreSQL cluster on 127.0.0.1
PGBIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
API_PORT=8081                   # 001_Alipay (also on port 80, see /etc/hosts)
ADMIN_PORT=8083                 # 003_part
MEMBER_PORT=8085                # 005_part
STANDIN_PORT=8090               # stubs/StandIn: providers, gateways, bill query
export MONO_IOMAP=all
mkdir -p "$RUN"
