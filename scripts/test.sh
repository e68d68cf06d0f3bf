#!/usr/bin/env bash
# Builds the site, the stand-in servers and the tests, installs the browser libraries (scripts/libs.sh), starts MariaDB and the site (scripts/start.sh), runs the tests over HTTP, then stops all.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root"
dotnet build Site.csproj -nologo -v q
dotnet build stubs/StubServers/StubServers.csproj -nologo -v q
dotnet build tests/SiteTests/SiteTests.csproj -nologo -v q
scripts/libs.sh
trap '"$root/scripts/stop.sh"' EXIT
scripts/start.sh
dotnet test tests/SiteTests/SiteTests.csproj --no-build -nologo
