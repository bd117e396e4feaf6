#!/usr/bin/env bash
# Builds and starts the program under Mono (and Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src -nologo -v q
exe=src/bin/Debug/net48/RavvedimentoCalc.exe
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
