#!/usr/bin/env bash
# Builds every project that builds today and runs the tests (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Native stand-ins (stubs/), next to the programs and the tests.
for out in out tests/bin; do
    make -s -C stubs/shim OUT="$PWD/$out"
    make -s -C stubs/win32 OUT="$PWD/$out"
done
dotnet build Stratus.sln -nologo -v q
dotnet test tests/Tests.csproj -nologo
