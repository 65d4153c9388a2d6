#!/usr/bin/env bash
# Builds the solution, starts the example's servers, runs the xunit tests under Mono, stops the servers.
set -euo pipefail
cd "$(dirname "$0")/.."

runner="$HOME/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
out=$(mktemp)
status=0
EXAMPLE_URL=http://127.0.0.1:${EXAMPLE_PORT:-8080}/ bash example/serve.sh mono "$runner" tests/bin/Debug/Tests.dll -noshadow 2>&1 | tee "$out" || status=$?
total=$(sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$out" | tail -n 1)
set -- ${total:-0 0 0 0}
echo "$(($1 - $3 - $4)) passed, $(($2 + $3)) failed, $4 skipped"
rm -f "$out"
exit $status
