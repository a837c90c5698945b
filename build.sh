#!/usr/bin/env bash
# Builds every project that builds today and runs the tests (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
# Native stand-ins (stubs/), next to the programs and the tests.
for out in out tests/bin; do
    make -s -C stubs/shim OUT="$PWD/$out"
done
# Programs whose Program.cs cannot build yet are left out here until their issue lands (README).
for project in 004_Shared/Shared.csproj 003_Windows/WindowsShared.csproj 001_WindowsServiceConfigurator/WindowsServiceConfigurator.csproj; do
    dotnet build "$project" -nologo -v q
done
dotnet test tests/Tests.csproj -nologo
