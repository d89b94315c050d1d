#!/usr/bin/env bash
# Builds the program and its stand-ins, then runs every test under Mono inside a virtual X display.
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build src/IOConfigTool.csproj
xvfb-run -a dotnet test tests/IOConfigTool.Tests/IOConfigTool.Tests.csproj --logger "console;verbosity=normal"
