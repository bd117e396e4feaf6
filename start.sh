#!/usr/bin/env bash
# Builds and starts the program under Mono (and Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src -nologo -v q
exe=src/bin/Debug/net48/RavvedimentoCalc.exe
# The stand-in servers of stubs/ answer on this machine; the built config points the settings at them.
port=${STUB_PORT:-8765}
python3 stubs/server.py --port "$port" >> stubs/server.log 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null || true' EXIT
sed -i -E "s#https?://[a-z0-9.:-]+(/[^<]*)?</value>#http://127.0.0.1:$port\1</value>#" "$exe.config"
sleep 1
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
