#!/usr/bin/env bash
# Builds the solution and runs every test: the net48 tests under Mono with the xunit console
# runner, and the Modbus2 test on .NET. Ends with one line "N passed, N failed" over both.
set -u
cd "$(dirname "$0")/.."
out=$(mktemp -d)
gcc -shared -fPIC -o "$out/ptyshim.so" stubs/ptyshim.c -ldl || exit 1
dotnet build Excelogger.sln -nologo -v q || exit 1
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
LD_PRELOAD="$out/ptyshim.so" mono "$runner" tests/Excelogger.Tests/bin/Debug/net48/Excelogger.Tests.dll -xml "$out/mono.xml" | tee "$out/mono.log"
dotnet test tests/Modbus2.Tests/Modbus2.Tests.csproj --no-build --logger "trx;LogFileName=$out/net.trx" | tee "$out/net.log"
count() { grep -o "$1=\"[0-9]*\"" "$2" 2>/dev/null | head -n 1 | grep -o '[0-9]*' || echo 0; }
passed=$(( $(count passed "$out/mono.xml") + $(count passed "$out/net.trx") ))
failed=$(( $(count failed "$out/mono.xml") + $(count failed "$out/net.trx") ))
# A runner that did not report counts as one failure.
[ -s "$out/mono.xml" ] || failed=$((failed + 1))
[ -s "$out/net.trx" ] || failed=$((failed + 1))
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
