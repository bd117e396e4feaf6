#!/usr/bin/env bash
# Builds and starts the program under Mono (and Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src -nologo -v q
exe=src/bin/Debug/net48/RavvedimentoCalc.exe
# Windows' WinVerifyTrust stand-in, mapped in for Mono by the dllmap in the exe's config.
gcc -shared -fPIC -o src/bin/Debug/net48/libwintrust-standin.so stubs/wintrust.c
# The stand-in servers of stubs/ answer on this machine; the built config points the settings at them.
port=${STUB_PORT:-8765}
# UPDATE_DIR (optional): the folder whose release.json and package the update service serves.
python3 stubs/server.py --port "$port" ${UPDATE_DIR:+--update-dir "$UPDATE_DIR"} >> stubs/server.log 2>&1 &
stub=$!
trap 'kill $stub 2>/dev/null || true' EXIT
sed -i -E "s#https?://[a-z0-9.:-]+(/[^<]*)?</value>#http://127.0.0.1:$port\1</value>#" "$exe.config"
sleep 1
if [ -n "${DISPLAY:-}" ]; then mono "$exe"; else xvfb-run -a mono "$exe"; fi
