#!/usr/bin/env bash
# Builds and runs all tests. Servers the tests need are started here on 127.0.0.1 and stopped at
# the end.
set -e
cd "$(dirname "$0")"
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
/usr/bin/python3 stubs/linksmart/linksmart.py stubs/linksmart/catalogue.json & pids+=($!)
dotnet test MiroraR3D.sln
