#!/usr/bin/env bash
# Builds every project that builds today and runs the tests (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Native stand-ins (stubs/), next to the programs and the tests.
for out in out tests/bin; do
    make -s -C stubs/shim OUT="$PWD/$out"
    make -s -C stubs/win32 OUT="$PWD/$out"
    make -s -C stubs/sdp_proxy OUT="$PWD/$out"
done
dotnet build Stratus.sln -nologo -v q
# The installer's registry values, for the programs in out/ (see stubs/install.sh).
stubs/install.sh out
dotnet test tests/Tests.csproj -nologo
