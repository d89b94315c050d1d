#!/usr/bin/env bash
# Builds the program and its stand-ins, then runs every test under Mono inside a virtual X display.
set -uo pipefail
cd "$(dirname "$0")/.."
dotnet build src/IOConfigTool.csproj || exit 1
dotnet build tests/IOConfigTool.Tests/IOConfigTool.Tests.csproj || exit 1
log=$(mktemp)
MONO_ENV_OPTIONS=--debug xvfb-run -a dotnet test tests/IOConfigTool.Tests/IOConfigTool.Tests.csproj --no-build --logger "console;verbosity=normal" 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
# the closing line in the plain form: "N passed, N failed"
sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/\2 passed, \1 failed/p' "$log" | tail -1
rm -f "$log"
exit "$rc"
