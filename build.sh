#!/usr/bin/env bash
# Builds every part that is in the solution and runs the tests under Mono.
#   bash build.sh            build and run all tests
#   bash build.sh -class X   extra arguments go to xunit.console (e.g. -class, -method)
set -eo pipefail
cd "$(dirname "$0")"
dotnet build BrilatorPainter.slnx -c Debug -nologo -v q -clp:ErrorsOnly
bash stubs/native/build.sh tests/bin/Debug/net48 BrilatorPainter/bin/Debug/net48
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
export MONO_IOMAP=all
xvfb-run -a mono "$runner" tests/bin/Debug/net48/PainterTests.dll -noshadow -xml tests/bin/results.xml "$@"
