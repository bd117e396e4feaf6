#!/usr/bin/env bash
# Builds the program and its tests, then runs the tests under Mono (and Xvfb where there is no display).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/RavvedimentoCalc.Tests -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
runner="$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
tests=tests/RavvedimentoCalc.Tests/bin/Debug/net48/RavvedimentoCalc.Tests.dll
# Windows' WinVerifyTrust stand-in beside the tests, mapped in for Mono by the dllmap in the exe's config;
# -noshadow keeps the assemblies loading from that folder.
gcc -shared -fPIC -o "$(dirname "$tests")/libwintrust-standin.so" stubs/wintrust.c
if [ -n "${DISPLAY:-}" ]; then mono "$runner" "$tests" -noshadow "$@"; else xvfb-run -a mono "$runner" "$tests" -noshadow "$@"; fi
