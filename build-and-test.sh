#!/usr/bin/env bash
# Builds the solution and runs all tests under Mono (installed from Debian's packages if missing).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete >/dev/null
fi
dotnet build FSClientLauncher.slnx -c Release
out=tests/FSClientLauncher.Tests/bin/Release/net48
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
export MONO_IOMAP=all
# the launcher keeps its config, cache and logs under these folders: the tests get fresh ones
export XDG_CONFIG_HOME="$(mktemp -d)" XDG_DATA_HOME="$(mktemp -d)"
status=0
mono "$runner" "$out/FSClientLauncher.Tests.dll" -noshadow -xml "$out/results.xml" || status=$?
python3 - "$out/results.xml" <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
exit $status
