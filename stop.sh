#!/usr/bin/env bash
# Stops what start.sh started.
run=${RUN_DIR:-$(cd "$(dirname "$0")" && pwd)/.run}
[ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null
for p in fastcgi sql outside; do [ -f "$run/$p.pid" ] && kill "$(cat "$run/$p.pid")" 2>/dev/null; done
pkill -f "fastcgi-mono-server4.*$run/site" 2>/dev/null
rm -f "$run"/*.pid
true
