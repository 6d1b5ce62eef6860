#!/bin/bash
# Sestavi vsechny projekty a spusti testy xunit pod Mono; pri chybe konci nenulovym kodem
set -e
cd "$(dirname "$0")"
for sProject in src/*/*.csproj tests/*.csproj; do
    dotnet build "$sProject" -nologo -v q
done
export MONO_IOMAP=all
mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Telvovio.WsDms.Tests.dll
