#!/usr/bin/env bash
# Builds and runs all tests. Servers the tests need are started here on 127.0.0.1 and stopped at
# the end.
set -e
cd "$(dirname "$0")"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
python3 stubs/cidem/server.py >/dev/null 2>&1 & pids+=($!)
python3 stubs/gamification/server.py >/dev/null 2>&1 & pids+=($!)
python3 stubs/content/server.py >/dev/null 2>&1 & pids+=($!)
dotnet test MiroraR3D.sln
