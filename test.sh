#!/usr/bin/env bash
# Build and test: installs what is missing, builds the solution, runs the tests under Mono and
# prints "N passed, N failed". Exits non-zero on any failure. Arguments go to the xunit runner (e.g. -class NAME).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1

need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx-light)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

dotnet build ValsaLia.sln -nologo -v q -clp:ErrorsOnly

# The site (and the SQL Server replacement) on their own ports, from a temporary copy of the web root
run=$(mktemp -d)
cleanup() { RUN_DIR="$run" ./stop.sh; rm -rf "$run"; }
trap cleanup EXIT
site_port=${TEST_SITE_PORT:-18080} sql_port=${TEST_SQL_PORT:-14331}
SMTP_PORT=$((site_port + 5)) SMS_PORT=$((site_port + 6)) API_PORT=$((site_port + 7)) RUN_DIR="$run" FCGI_PORT=${TEST_FCGI_PORT:-19000} SQL_PORT=$sql_port ./start.sh $site_port > /dev/null
for _ in $(seq 50); do (echo > /dev/tcp/127.0.0.1/$sql_port) 2>/dev/null && break; sleep 0.2; done
# The scheduled tasks run every 2 seconds here; the interval is read when the program starts.
sed -i 's#<autoTaskInterval>[0-9]*<#<autoTaskInterval>2<#' "$run/site/Config/System.config"
export VALSALIA_TEST_SQL=127.0.0.1,$sql_port VALSALIA_TEST_SITE=http://127.0.0.1:$site_port VALSALIA_TEST_OUTSIDE=$run/outside VALSALIA_TEST_SITE_ROOT="$run/site"

runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
rc=0
(cd tests/ValsaLia.Tests/bin/Debug && mono "$runner" ValsaLia.Tests.dll "$@" -xml "$PWD/results.xml" -noshadow) || rc=$?
python3 - tests/ValsaLia.Tests/bin/Debug/results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {int(a.get('failed')) + int(a.get('errors', 0))} failed, {a.get('skipped')} skipped")
PY
exit $rc
