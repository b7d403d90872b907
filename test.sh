#!/usr/bin/env bash
# Builds everything and runs the tests under Mono, installing Mono from Debian's packages when it is missing.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update && apt-get install -y --no-install-recommends mono-complete
fi
dotnet build PlaceBlockGroup.slnx -nologo -v q
# Settings, logs and the history file go to a fresh folder, never to one left by an earlier run.
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
XDG_CONFIG_HOME=$home/config XDG_DATA_HOME=$home/data MONO_IOMAP=all \
  mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
  tests/bin/Debug/net48/PlaceBlockGroup.Tests.dll -noshadow "$@"
