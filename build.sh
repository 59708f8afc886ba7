#!/usr/bin/env bash
# Builds zendeNex, pelvaRel, the stand-ins and the tests into bin/, then runs every test under
# mono on a virtual display. Exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p bin bin/tests
for lib in coredll scanRDLL sms; do
  gcc -shared -fPIC -O2 -Wall -Wno-unused-result -Wno-format-truncation -o bin/lib$lib.so stubs/$lib.c
done
cp bin/libcoredll.so bin/libCoreDll.so   # the code spells it both ways
cp bin/lib*.so bin/tests/
dotnet build tests/zendeNex.Tests.csproj -c Release -nologo -v q
runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
cd bin/tests
MONO_IOMAP=all xvfb-run -a -s "-screen 0 800x600x24" mono "$runner" zendeNex.Tests.dll -parallel none -noshadow
