#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, starting the project's MariaDB first.
set -euo pipefail
cd "$(dirname "$0")"
bash db/start.sh
dotnet build BackEnd.slnx
packages=${NUGET_PACKAGES:-$HOME/.nuget/packages}
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Tests.dll -noshadow "$@"
