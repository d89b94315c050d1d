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
awk '/^ *Total tests:/ {t = 1} t && /^ *Passed:/ {p = $2} t && /^ *Failed:/ {f = $2}
     END {if (t) printf "%d passed, %d failed\n", p, f}' "$log"
rm -f "$log"
exit "$rc"
